/*
 * A WinForms user control for editing a series as comma-separated text after a fixed Control
 * label, and for reporting each valid result to subscribers of EvtDilutionSeries. Typed input is
 * committed on Enter, Tab or leaving the text box; HandleDilutionSeriesInputString then checks it,
 * parses it into a DilutionSeries and passes it to SetDilutionSeries. SetDilutionSeries refreshes
 * the text, the wash-out check box, the series type radio buttons and a rendered strip image that
 * covers the text box until it is clicked. The preset buttons, the Auto dialog, the wash-out check
 * box and the type radio buttons all build a series and pass it through SetDilutionSeries as well.
 * The handlers share the seriesType, cumulativeSeries and notifyWashOutPhaseCheckedChanged fields.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// A custom control for easier editing of dilution series (include the DilutionSeries, DilutionSeriesStripCreator, and DilutionSeriesGenerator classes).
    /// </summary>
    public class DilutionSeriesTextBox : UserControl, IDilutionSeriesTextBox
    {
        /// <summary>
        /// When false, OnCheckBoxWashOutPhaseCheckedChanged ignores changes, so code can set the
        /// check box without the handler rebuilding the series. Each place that clears it sets it
        /// back to true right after its assignment.
        /// </summary>
        private bool notifyWashOutPhaseCheckedChanged = true;
        /// <summary>
        /// Passed to the strip creators; it changes only through the cumulative argument of
        /// SetDilutionSeries.
        /// </summary>
        private bool cumulativeSeries = true;
        /// <summary>
        /// The type used to check and parse the text box content; set by SetSeriesType and by the
        /// type radio button handler.
        /// </summary>
        private DilutionSeries.enSeriesType seriesType;
        /// <summary>
        /// Both strips are owned by this control, replaced on every SetDilutionSeries and disposed
        /// in Dispose; the mouse enter and leave handlers swap them in the picture box.
        /// </summary>
        private Bitmap normalBitmap;
        private Bitmap highlightBitmap;

        private IContainer components;
        private Panel panelSeries;
        private CheckBox checkBoxWashOutPhase;
        private Button buttonDefault1To10;
        private Button buttonDefault1To3;
        private TextBox textBoxDilutionSeries;
        private PictureBox pictureBoxSeriesStrip;
        private ToolTip toolTip;
        private Label labelControl;
        private GroupBox groupBoxDefaultSeries;
        private GroupBox groupBoxSeriesType;
        private RadioButton radioButtonLabelled;
        private RadioButton radioButtonDilution;
        private TableLayoutPanel tableLayoutPanel2;
        private Panel panelLower;
        private Panel panelUpper;
        private TableLayoutPanel tableLayoutPanel1;
        private Button buttonAuto;
        private ToolTip toolTipBalloon;

        /// <summary>
        /// A general event argument for notification about a changed Dilution Series.
        /// </summary>
        public class DilutionSeriesEventArgs : EventArgs
        {
            /// <summary>
            /// Creates new <see cref="DilutionSeriesEventArgs"/>.
            /// </summary>
            /// <param name="dilutionSeries">The Dilution Series object to be notified.</param>
            public DilutionSeriesEventArgs(DilutionSeries dilutionSeries)
            {
                DilutionSeries = dilutionSeries;
            }

            /// <summary>
            /// Gets the Dilution Series object.
            /// </summary>
            public DilutionSeries DilutionSeries { get; }
        }

        /// <summary>
        /// Notifies clients about a modified Dilution Series.
        /// </summary>
        public event EventHandler<DilutionSeriesEventArgs> EvtDilutionSeries;

        /// <summary>
        /// Gets a <see cref="Control"/> object (implements the <see cref="IDilutionSeriesTextBox"/> interface).
        /// </summary>
        public Control Control => this;

        /// <summary>
        /// Creates new <see cref="DilutionSeriesTextBox"/>.
        /// </summary>
        public DilutionSeriesTextBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Enables or disables all controls.
        /// </summary>
        /// <param name="enable">If <see langword="true"/> then all controls will be enabled.</param>
        public void EnableControls(bool enable)
        {
            // The text box is made read-only rather than disabled, so its text stays visible while
            // editing is blocked.
            textBoxDilutionSeries.ReadOnly = !enable;
            pictureBoxSeriesStrip.Enabled = enable;
            radioButtonDilution.Enabled = enable;
            radioButtonLabelled.Enabled = enable;
            buttonAuto.Enabled = enable;
            buttonDefault1To10.Enabled = enable;
            buttonDefault1To3.Enabled = enable;
            checkBoxWashOutPhase.Enabled = enable;
        }

        /// <summary>
        /// Sets the type of the Dilution Series.
        /// </summary>
        /// <param name="type"></param>
        private void SetSeriesType(DilutionSeries.enSeriesType type)
        {
            // If this changes which radio button is checked, OnRadioButtonLabeledCheckedChanged
            // runs during the assignment and calls SetDilutionSeries with a Control-only series;
            // the caller's later steps then overwrite that result.
            seriesType = type;
            if (type == DilutionSeries.enSeriesType.Labelled)
            {
                radioButtonLabelled.Checked = true;
            }
            else
            {
                radioButtonDilution.Checked = true;
            }
        }

        /// <summary>
        /// Sets a new Dilution Series.
        /// </summary>
        /// <param name="series"></param>
        /// <param name="cumulative"></param>
        public void SetDilutionSeries(DilutionSeries series, bool cumulative)
        {
            // The type is set first so that the later check and parse of the text box content uses
            // the type of this series.
            SetSeriesType(series.SeriesType);
            cumulativeSeries = cumulative;
            // The Control entry is shown by the fixed label beside the text box, and
            // GetTextBoxTextAsSeries puts it back in front when the text is read.
            textBoxDilutionSeries.Text = series.ToString(true);  // exclude Control

            // turn off signaling if checked state is changed
            notifyWashOutPhaseCheckedChanged = false;
            // Without the guard, the handler would rebuild the series from the text and call
            // SetDilutionSeries again from inside this call.
            checkBoxWashOutPhase.Checked = series.HasWashOutPhase;
            notifyWashOutPhaseCheckedChanged = true;

            // create small series strip
            normalBitmap?.Dispose(); normalBitmap = null;
            highlightBitmap?.Dispose(); highlightBitmap = null;

            normalBitmap = DilutionSeriesStripCreator.CreateStrip(series, cumulativeSeries);
            highlightBitmap = DilutionSeriesStripCreator.CreateStripHighlight(series, cumulativeSeries);

            // Example: a 400 px strip in the 657 px box is drawn at its own size, while an 800 px
            // strip is stretched to fit the box.
            pictureBoxSeriesStrip.SizeMode = normalBitmap.Width <= pictureBoxSeriesStrip.Width ? PictureBoxSizeMode.Normal : PictureBoxSizeMode.StretchImage;
            pictureBoxSeriesStrip.Image = normalBitmap;
            // The tooltip lists the whole series, Control included, because ToString is called
            // here without the flag.
            string setText = "Click to modify the Series\n\n";
            setText += series.ToString();
            toolTip.SetToolTip(pictureBoxSeriesStrip, setText);

            // The event is built from the text box content, which by now holds this series.
            SignalDilutionSeries();
            ShowSeriesStrip();
        }

        /// <summary>
        /// Resets the background color when the input changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTextBoxDilutionSeriesTextChanged(object sender, EventArgs e)
        {
            // Clears the red background set by ShowInvalidSeriesString as soon as the user edits
            // the text.
            textBoxDilutionSeries.BackColor = Color.White;
        }

        /// <summary>
        /// Displays a balloon tip if the input was inappropriate.
        /// </summary>
        /// <param name="textBox"></param>
        private void ShowInvalidSeriesString(TextBox textBox)
        {
            textBox.BackColor = Color.Red;

            string messageSuperior = "Please only use the terms \"" + DilutionSeries.ControlLabel + "\" for the control phase and \"" + DilutionSeries.WashOutLabel + "\" for the wash out phase.";
            string messageInferior = "\nDoses must be separated by commas and entered in an increasing order." 
                                    + "\nDouble entries are not allowed.";
            // The balloon is placed relative to the text box, 30 px in from its right edge and 140
            // px above it, and closes after 5000 ms.
            toolTipBalloon.Show(messageSuperior + messageInferior, textBox, textBox.Width - 30, -140, 5000);
        }

        /// <summary>
        /// The Dilution Series needs to be valid or else the event won't be fired.
        /// </summary>
        private void SignalDilutionSeries()
        {
            // The delegate is copied to a local, so the null check and the call use the same
            // handler list.
            EventHandler<DilutionSeriesEventArgs> dilutionSeriesEventHandler = EvtDilutionSeries;
            string textString = GetTextBoxTextAsSeries();
            if (dilutionSeriesEventHandler != null)
            {
                // Text that fails the check raises no event and leaves the subscribers' series as
                // it was.
                if (DilutionSeries.Check(textString, seriesType))
                {
                    var series = new DilutionSeries(textString, seriesType);
                    dilutionSeriesEventHandler(this, new DilutionSeriesEventArgs(series));
                }
            }
        }

        /// <summary>
        /// Gets the input as a proper Dilution Series string. If nothing is there, the string cannot be a valid series. Hence, just return the leading Control prefix.
        /// </summary>
        /// <returns></returns>
        private string GetTextBoxTextAsSeries()
        {
            // Example: text "1, 3, 10" gives ControlLabel followed by ", 1, 3, 10"; empty or
            // whitespace-only text gives ControlLabel alone.
            if (textBoxDilutionSeries.Text.Trim().Length > 0)
            {
                return DilutionSeries.ControlLabel + ", " + textBoxDilutionSeries.Text;
            }
            return DilutionSeries.ControlLabel;
        }

        private void OnButtonDefault1To3Click(object sender, EventArgs e)
        {
            // The current check box state decides whether the preset series includes a wash-out
            // phase.
            DilutionSeries series = ExperimentSettings.GetDilutionSeriesDefault1To3(checkBoxWashOutPhase.Checked);
            SetDilutionSeries(series, cumulativeSeries);
            SignalDilutionSeries();
        }

        private void OnButtonDefault1To10Click(object sender, EventArgs e)
        {
            DilutionSeries series = ExperimentSettings.GetDilutionSeriesDefault1To10(checkBoxWashOutPhase.Checked);
            SetDilutionSeries(series, cumulativeSeries);
            SignalDilutionSeries();
        }

        private void OnCheckBoxWashOutPhaseCheckedChanged(object sender, EventArgs e)
        {
            if (notifyWashOutPhaseCheckedChanged)
            {
                // The series is rebuilt from the text, the wash-out entry is added or removed to
                // match the check box, and SetDilutionSeries writes the result back to the text
                // box.
                string textString = GetTextBoxTextAsSeries();
                if (DilutionSeries.Check(textString, seriesType))
                {
                    var series = new DilutionSeries(textString, seriesType);
                    if (series.HasWashOutPhase)
                    {
                        if (!checkBoxWashOutPhase.Checked)
                        {
                            series.Remove(DilutionSeries.WashOutLabel);
                        }
                    }
                    else
                    {
                        if (checkBoxWashOutPhase.Checked)
                        {
                            series.AddWashOut();
                        }
                    }
                    SetDilutionSeries(series, cumulativeSeries);
                }
                else
                {
                    // invalid input string -> switch back checked state and notification
                    notifyWashOutPhaseCheckedChanged = false;
                    // With the guard off, flipping the check box back does not re-enter this
                    // handler.
                    checkBoxWashOutPhase.Checked = !checkBoxWashOutPhase.Checked;
                    notifyWashOutPhaseCheckedChanged = true;
                }
            }
        }

        private void OnTextBoxDilutionSeriesKeyUp(object sender, KeyEventArgs e)
        {
            // Enter and Tab commit the text here, and leaving the text box commits it in
            // OnTextBoxDilutionSeriesLeave.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Tab)
            {
                HandleDilutionSeriesInputString();
            }
        }

        private void OnTextBoxDilutionSeriesLeave(object sender, EventArgs e)
        {
            bool hasMouseDefaultButton1to3 = false;
            bool hasMouseDefaultButton1to10 = false;

            // Mouse bounds are tested in each button's parent coordinates, because Bounds is given
            // relative to the parent.
            if (buttonDefault1To3.Bounds.Contains(buttonDefault1To3.Parent.PointToClient(Control.MousePosition)))
            {
                hasMouseDefaultButton1to3 = true;
            }
            if (buttonDefault1To10.Bounds.Contains(buttonDefault1To10.Parent.PointToClient(Control.MousePosition)))
            {
                hasMouseDefaultButton1to10 = true;
            }

            if (Enum.GetValues(typeof(MouseButtons)).Length > 0)
            {
                // While the pointer is over either preset button, the typed text is not validated.
                // The button's click then replaces the series, without an error balloon for the
                // old text.
                if (hasMouseDefaultButton1to10 || hasMouseDefaultButton1to3)
                {
                    return;
                }
            }

            HandleDilutionSeriesInputString();
        }

        private void HandleDilutionSeriesInputString()
        {
            // Runs for both Enter/Tab and leaving the text box: the text is checked, parsed with
            // the current seriesType and applied, or marked invalid.
            string textString = GetTextBoxTextAsSeries();
            if (DilutionSeries.Check(textString, seriesType))
            {
                var series = new DilutionSeries(textString, seriesType);

                // adjust the wash-out checkbox
                if (series.HasWashOutPhase)
                {
                    if (!checkBoxWashOutPhase.Checked)
                    {
                        // The check box is set to match the parsed series with the guard off, so
                        // the handler does not add or remove a wash-out phase a second time.
                        notifyWashOutPhaseCheckedChanged = false;
                        checkBoxWashOutPhase.Checked = true;
                        notifyWashOutPhaseCheckedChanged = true;
                    }
                }
                else
                {
                    if (checkBoxWashOutPhase.Checked)
                    {
                        notifyWashOutPhaseCheckedChanged = false;
                        checkBoxWashOutPhase.Checked = false;
                        notifyWashOutPhaseCheckedChanged = true;
                    }
                }
                SetDilutionSeries(series, cumulativeSeries);
                SignalDilutionSeries();
            }
            else
            {
                // Invalid text only gets the red background and the balloon; the strip, the check
                // box and the subscribers keep the previous series.
                ShowInvalidSeriesString(textBoxDilutionSeries);
            }
        }

        private void OnPictureBoxSeriesStripClick(object sender, EventArgs e)
        {
            // Clicking the strip uncovers the text box and gives it focus for editing.
            HideSeriesStrip();
        }

        /// <summary>
        /// Shows the Series Strip over the TextBox for the Control Strip input.
        /// </summary>
        private void ShowSeriesStrip()
        {
            pictureBoxSeriesStrip.Visible = true;
        }

        /// <summary>
        /// Activates the TextBox for the Control Strip input and hides the Series Strip.
        /// </summary>
        private void HideSeriesStrip()
        {
            pictureBoxSeriesStrip.Visible = false;
            textBoxDilutionSeries.Select();
        }

        /// <summary>
        /// Lets callers open the text box for editing the same way a click on the strip does.
        /// </summary>
        public void SetFocusToTextBox()
        {
            HideSeriesStrip();
        }

        private void OnRadioButtonLabeledCheckedChanged(object sender, EventArgs e)
        {
            // This handler is wired only to the Labelled button, but it runs for both checking and
            // unchecking it, so it covers every switch between the two types.
            seriesType = radioButtonLabelled.Checked ? DilutionSeries.enSeriesType.Labelled : DilutionSeries.enSeriesType.Numeric;
            // Switching type throws away the entered entries and starts again from a Control-only
            // series of the new type.
            var series = new DilutionSeries(DilutionSeries.ControlLabel, seriesType);
            SetDilutionSeries(series, cumulativeSeries);
            SetFocusToTextBox();
        }

        private void OnButtonAutoClick(object sender, EventArgs e)
        {
            using (DilutionSeriesAutoDlg dlg = new DilutionSeriesAutoDlg())
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // Example: BaseName "Well" with 3 repetitions gives ControlLabel followed by
                    // ", Well 1, Well 2, Well 3"; 0 repetitions gives Control only.
                    string newSeriesStr = DilutionSeries.ControlLabel;

                    for (int i = 0; i < dlg.Repetitions; i++)
                        newSeriesStr += ", " + dlg.BaseName + " " + (i+1).ToString();

                    // The generated series is always Labelled, so SetDilutionSeries switches the
                    // radio buttons to that type.
                    var newSeries = new DilutionSeries(newSeriesStr, DilutionSeries.enSeriesType.Labelled);
                    SetDilutionSeries(newSeries, cumulativeSeries);
                    SignalDilutionSeries();
                }
            }
        }

        private void OnPictureBoxSeriesStripMouseEnter(object sender, EventArgs e)
        {
            // The strips stay null until the first SetDilutionSeries, so the image is swapped only
            // after that.
            if (highlightBitmap != null)
            {
                pictureBoxSeriesStrip.Image = highlightBitmap;
            }
        }

        private void OnPictureBoxSeriesStripMouseLeave(object sender, EventArgs e)
        {
            if (normalBitmap != null)
            {
                pictureBoxSeriesStrip.Image = normalBitmap;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the two strip bitmaps owned by this control; components holds both
                // tooltips.
                highlightBitmap?.Dispose(); highlightBitmap = null;
                normalBitmap?.Dispose(); normalBitmap = null;
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a two-row layout. The 32 px top row holds the strip docked over the "Control,"
        /// label and text box. The lower row holds the type radio buttons, the Auto button, the
        /// preset buttons and the wash-out check box. Dilution starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.panelSeries = new Panel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.panelLower = new Panel();
            this.buttonAuto = new Button();
            this.groupBoxDefaultSeries = new GroupBox();
            this.buttonDefault1To3 = new Button();
            this.buttonDefault1To10 = new Button();
            this.checkBoxWashOutPhase = new CheckBox();
            this.groupBoxSeriesType = new GroupBox();
            this.radioButtonLabelled = new RadioButton();
            this.radioButtonDilution = new RadioButton();
            this.panelUpper = new Panel();
            this.pictureBoxSeriesStrip = new PictureBox();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.labelControl = new Label();
            this.textBoxDilutionSeries = new TextBox();
            this.toolTip = new ToolTip(this.components);
            this.toolTipBalloon = new ToolTip(this.components);
            this.panelSeries.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panelLower.SuspendLayout();
            this.groupBoxDefaultSeries.SuspendLayout();
            this.groupBoxSeriesType.SuspendLayout();
            this.panelUpper.SuspendLayout();
            ((ISupportInitialize)this.pictureBoxSeriesStrip).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            //
            // panelSeries
            //
            this.panelSeries.Controls.Add(this.tableLayoutPanel2);
            this.panelSeries.Dock = DockStyle.Fill;
            this.panelSeries.Location = new Point(0, 0);
            this.panelSeries.Name = "panelSeries";
            this.panelSeries.Size = new Size(663, 87);
            this.panelSeries.TabIndex = 1;
            //
            // tableLayoutPanel2
            //
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.panelLower, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.panelUpper, 0, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 2;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new Size(663, 87);
            this.tableLayoutPanel2.TabIndex = 32;
            //
            // panelLower
            //
            this.panelLower.Controls.Add(this.buttonAuto);
            this.panelLower.Controls.Add(this.groupBoxDefaultSeries);
            this.panelLower.Controls.Add(this.checkBoxWashOutPhase);
            this.panelLower.Controls.Add(this.groupBoxSeriesType);
            this.panelLower.Dock = DockStyle.Fill;
            this.panelLower.Location = new Point(3, 35);
            this.panelLower.Name = "panelLower";
            this.panelLower.Size = new Size(657, 49);
            this.panelLower.TabIndex = 0;
            //
            // buttonAuto
            //
            this.buttonAuto.Location = new Point(257, 19);
            this.buttonAuto.Name = "buttonAuto";
            this.buttonAuto.Size = new Size(57, 23);
            this.buttonAuto.TabIndex = 31;
            this.buttonAuto.Text = "Auto";
            this.toolTip.SetToolTip(this.buttonAuto, "Edit the Series");
            this.buttonAuto.UseVisualStyleBackColor = true;
            this.buttonAuto.Click += new EventHandler(this.OnButtonAutoClick);
            //
            // groupBoxDefaultSeries
            //
            this.groupBoxDefaultSeries.Controls.Add(this.buttonDefault1To3);
            this.groupBoxDefaultSeries.Controls.Add(this.buttonDefault1To10);
            this.groupBoxDefaultSeries.Location = new Point(320, 3);
            this.groupBoxDefaultSeries.Name = "groupBoxDefaultSeries";
            this.groupBoxDefaultSeries.Size = new Size(152, 43);
            this.groupBoxDefaultSeries.TabIndex = 30;
            this.groupBoxDefaultSeries.TabStop = false;
            this.groupBoxDefaultSeries.Text = "Predefined Series";
            //
            // buttonDefault1To3
            //
            this.buttonDefault1To3.Location = new Point(15, 16);
            this.buttonDefault1To3.Name = "buttonDefault1To3";
            this.buttonDefault1To3.Size = new Size(55, 23);
            this.buttonDefault1To3.TabIndex = 23;
            this.buttonDefault1To3.Text = "1:3";
            this.buttonDefault1To3.UseVisualStyleBackColor = true;
            this.buttonDefault1To3.Click += new EventHandler(this.OnButtonDefault1To3Click);
            //
            // buttonDefault1To10
            //
            this.buttonDefault1To10.Location = new Point(84, 16);
            this.buttonDefault1To10.Name = "buttonDefault1To10";
            this.buttonDefault1To10.Size = new Size(55, 23);
            this.buttonDefault1To10.TabIndex = 24;
            this.buttonDefault1To10.Text = "1:10";
            this.buttonDefault1To10.UseVisualStyleBackColor = true;
            this.buttonDefault1To10.Click += new EventHandler(this.OnButtonDefault1To10Click);
            //
            // checkBoxWashOutPhase
            //
            this.checkBoxWashOutPhase.AutoSize = true;
            this.checkBoxWashOutPhase.Location = new Point(478, 23);
            this.checkBoxWashOutPhase.Name = "checkBoxWashOutPhase";
            this.checkBoxWashOutPhase.Size = new Size(129, 17);
            this.checkBoxWashOutPhase.TabIndex = 25;
            this.checkBoxWashOutPhase.Text = "Add Wash-Out Phase";
            this.checkBoxWashOutPhase.UseVisualStyleBackColor = true;
            this.checkBoxWashOutPhase.CheckedChanged += new EventHandler(this.OnCheckBoxWashOutPhaseCheckedChanged);
            //
            // groupBoxSeriesType
            //
            this.groupBoxSeriesType.Controls.Add(this.radioButtonLabelled);
            this.groupBoxSeriesType.Controls.Add(this.radioButtonDilution);
            this.groupBoxSeriesType.Location = new Point(5, 3);
            this.groupBoxSeriesType.Name = "groupBoxSeriesType";
            this.groupBoxSeriesType.Size = new Size(246, 43);
            this.groupBoxSeriesType.TabIndex = 29;
            this.groupBoxSeriesType.TabStop = false;
            this.groupBoxSeriesType.Text = "Series Type";
            //
            // radioButtonLabelled
            //
            this.radioButtonLabelled.AutoSize = true;
            this.radioButtonLabelled.Location = new Point(143, 19);
            this.radioButtonLabelled.Name = "radioButtonLabelled";
            this.radioButtonLabelled.Size = new Size(97, 17);
            this.radioButtonLabelled.TabIndex = 1;
            this.radioButtonLabelled.Text = "Labelled Series";
            this.radioButtonLabelled.UseVisualStyleBackColor = true;
            this.radioButtonLabelled.CheckedChanged += new EventHandler(this.OnRadioButtonLabeledCheckedChanged);
            //
            // radioButtonDilution
            //
            this.radioButtonDilution.AutoSize = true;
            this.radioButtonDilution.Checked = true;
            this.radioButtonDilution.Location = new Point(27, 19);
            this.radioButtonDilution.Name = "radioButtonDilution";
            this.radioButtonDilution.Size = new Size(92, 17);
            this.radioButtonDilution.TabIndex = 0;
            this.radioButtonDilution.TabStop = true;
            this.radioButtonDilution.Text = "Dilution Series";
            this.radioButtonDilution.UseVisualStyleBackColor = true;
            //
            // panelUpper
            //
            this.panelUpper.Controls.Add(this.pictureBoxSeriesStrip);
            this.panelUpper.Controls.Add(this.tableLayoutPanel1);
            this.panelUpper.Dock = DockStyle.Fill;
            this.panelUpper.Location = new Point(3, 3);
            this.panelUpper.Name = "panelUpper";
            this.panelUpper.Size = new Size(657, 26);
            this.panelUpper.TabIndex = 1;
            //
            // pictureBoxSeriesStrip
            //
            this.pictureBoxSeriesStrip.Dock = DockStyle.Top;
            this.pictureBoxSeriesStrip.Location = new Point(0, 0);
            this.pictureBoxSeriesStrip.Name = "pictureBoxSeriesStrip";
            this.pictureBoxSeriesStrip.Size = new Size(657, 26);
            this.pictureBoxSeriesStrip.TabIndex = 26;
            this.pictureBoxSeriesStrip.TabStop = false;
            this.toolTip.SetToolTip(this.pictureBoxSeriesStrip, "Click to modify the Series");
            this.pictureBoxSeriesStrip.Click += new EventHandler(this.OnPictureBoxSeriesStripClick);
            this.pictureBoxSeriesStrip.MouseEnter += new EventHandler(this.OnPictureBoxSeriesStripMouseEnter);
            this.pictureBoxSeriesStrip.MouseLeave += new EventHandler(this.OnPictureBoxSeriesStripMouseLeave);
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.labelControl, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.textBoxDilutionSeries, 1, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(657, 26);
            this.tableLayoutPanel1.TabIndex = 31;
            //
            // labelControl
            //
            this.labelControl.AutoSize = true;
            this.labelControl.Location = new Point(3, 0);
            this.labelControl.Name = "labelControl";
            this.labelControl.Padding = new Padding(0, 5, 0, 0);
            this.labelControl.Size = new Size(43, 18);
            this.labelControl.TabIndex = 27;
            this.labelControl.Text = "Control,";
            //
            // textBoxDilutionSeries
            //
            this.textBoxDilutionSeries.Dock = DockStyle.Fill;
            this.textBoxDilutionSeries.Location = new Point(53, 3);
            this.textBoxDilutionSeries.Name = "textBoxDilutionSeries";
            this.textBoxDilutionSeries.Size = new Size(601, 20);
            this.textBoxDilutionSeries.TabIndex = 17;
            this.textBoxDilutionSeries.TextChanged += new EventHandler(this.OnTextBoxDilutionSeriesTextChanged);
            this.textBoxDilutionSeries.KeyUp += new KeyEventHandler(this.OnTextBoxDilutionSeriesKeyUp);
            this.textBoxDilutionSeries.Leave += new EventHandler(this.OnTextBoxDilutionSeriesLeave);
            //
            // toolTipBalloon
            //
            this.toolTipBalloon.IsBalloon = true;
            this.toolTipBalloon.ToolTipTitle = "Invalid Input!";
            //
            // DilutionSeriesTextBox
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panelSeries);
            this.Name = "DilutionSeriesTextBox";
            this.Size = new Size(663, 87);
            this.panelSeries.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.panelLower.ResumeLayout(false);
            this.panelLower.PerformLayout();
            this.groupBoxDefaultSeries.ResumeLayout(false);
            this.groupBoxSeriesType.ResumeLayout(false);
            this.groupBoxSeriesType.PerformLayout();
            this.panelUpper.ResumeLayout(false);
            ((ISupportInitialize)this.pictureBoxSeriesStrip).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
