/*
 * A modal WinForms dialog that lets the user pick one option in each of five experiment categories
 * (stimulation, dosing, pipetting, recording, reporting) from image buttons. The constructor loads
 * the passed settings into a view model, builds the controls, then binds every radio button's
 * Checked state to one enum property of the view model. The view model is the single shared state:
 * converters turn its enum into each button's checked flag and turn clicks back into enum values.
 * Hovering a category's group box fills the right-hand rich text box with help for that category.
 * Save and Cancel only set DialogResult and close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.GUI.Converter;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.GUI.Utils;

namespace Branelor.Multiwell.GUI
{
	public class ExperimentSettingsCustomizationDlg : Form
	{
		/// <summary>
		/// Holds the enum values the buttons edit; it is filled before any binding exists, so the
		/// first ReadValue calls show the passed settings rather than the designer defaults.
		/// </summary>
		private ExperimentDefinitionSettingsViewModel viewModel;
		private System.ComponentModel.IContainer components = null;
		private TableLayoutPanel tableLayoutPanel1;
		private Label labelExperimentName;
		private Panel panelButtons;
		private Button buttonSave;
		private Button buttonCancel;
		private TableLayoutPanel tableLayoutPanel2;
		private Panel panel1;
		private GroupBox groupBoxReporting;
		private FlowLayoutPanel flowLayoutPanel4;
		private RadioButton radioButtonReportNone;
		private RadioButton radioButtonReportPdf;
		private GroupBox groupBoxRecording;
		private FlowLayoutPanel flowLayoutPanel3;
		private RadioButton radioButtonRecordSingle;
		private RadioButton radioButtonRecordMultiple;
		private GroupBox groupBoxPipetting;
		private FlowLayoutPanel flowLayoutPanel2;
		private RadioButton radioButtonPipetManual;
		private RadioButton radioButtonPipetRobot;
		private GroupBox groupBoxDosingProtocol;
		private FlowLayoutPanel flowLayoutPanel1;
		private RadioButton radioButtonDosingCum;
		private RadioButton radioButtonDosingNonCum;
		private GroupBox groupBoxStimulation;
		private FlowLayoutPanel flpStimButtons;
		private RadioButton radioButtonStimNone;
		private RadioButton radioButtonStimElectrical;
		private RadioButton radioButtonStimLed;
		private RadioButton radioButtonStimBoth;
		private TableLayoutPanel tableLayoutPanel3;
		private Label labelCategoryName;
		private RichTextBox richTextBoxCategoryDescription;
		/// <summary>
		/// Regular and bold fonts at size 10 in the help box's font family, used to set
		/// SelectionFont for appended help text.
		/// </summary>
		private Font normalFont;
		private Font boldfont;
		private RadioButton radioButtonDosingNone;
		
		public ExperimentSettingsCustomizationDlg(ExperimentDefinitionSettings settings)
		{
			// copy settings object into the viewmodel
			viewModel = new ExperimentDefinitionSettingsViewModel();
			// Must run before InitializeBinding, since each binding reads the view model straight
			// away.
			viewModel.Populate(settings);

			// init winforms components
			InitializeComponent();

			// we bind the radio buttons and the viewmodel while using some 
			// converters while updating the view (when viewmodel data hast to be applied to controls) 
			// and parsing the controls to the viewmodel (when controls updated viewmodel)
			InitializeBinding();

			// Hooked after InitializeComponent because the group boxes are null until then; only
			// MouseEnter is subscribed, so the help text stays until another group box is entered.
			groupBoxStimulation.MouseEnter += OnStimulationMouseEnter;
			groupBoxDosingProtocol.MouseEnter += OnDosingMouseEnter;
			groupBoxPipetting.MouseEnter += OnPipettingMouseEnter;
			groupBoxRecording.MouseEnter += OnRecordingMouseEnter;
			groupBoxReporting.MouseEnter += OnReportingMouseEnter;
			// Built from the rich text box's font, so it can only be created once
			// InitializeComponent has made that control.
			normalFont = new Font(richTextBoxCategoryDescription.Font.FontFamily, 10);
			boldfont = new Font(richTextBoxCategoryDescription.Font.FontFamily, 10, FontStyle.Bold);
		}

		/// <summary>
		/// Binds the label one way and every radio button two ways; within a category all buttons
		/// bind the same property, each with its own enum value.
		/// </summary>
		private void InitializeBinding()
		{
			// Binding for label showing the experiment name for which this setting applies
			labelExperimentName.DataBindings.Add("Text", viewModel, nameof(ExperimentDefinitionSettingsViewModel.Experiment), false, DataSourceUpdateMode.Never);
			// DataBindings[0] is the binding added just above, the label's only one; Format turns
			// the experiment value into display text each time the label is refreshed.
			labelExperimentName.DataBindings[0].Format += (s, e) => { e.Value = ExperimentSettingsCustomizationConverter.ExperimentToString(e.Value); } ;
		
			// radio buttons and viewmodel use converters to apply update from view to viewmodel and viewmodel to view
			SetUpButton(radioButtonDosingNone, nameof(ExperimentDefinitionSettingsViewModel.DosingProtocol), ExperimentDefinitionSettings.enDosingProtocol.None);
			SetUpButton(radioButtonDosingCum, nameof(ExperimentDefinitionSettingsViewModel.DosingProtocol), ExperimentDefinitionSettings.enDosingProtocol.Cumulative);
			SetUpButton(radioButtonDosingNonCum, nameof(ExperimentDefinitionSettingsViewModel.DosingProtocol), ExperimentDefinitionSettings.enDosingProtocol.NonCumulative);

			SetUpButton(radioButtonPipetManual, nameof(ExperimentDefinitionSettingsViewModel.Pipetting), ExperimentDefinitionSettings.enPipetting.Manual);
			SetUpButton(radioButtonPipetRobot, nameof(ExperimentDefinitionSettingsViewModel.Pipetting), ExperimentDefinitionSettings.enPipetting.Robot);

			SetUpButton(radioButtonStimNone, nameof(ExperimentDefinitionSettingsViewModel.Stimulation), ExperimentDefinitionSettings.enStimulation.None);
			SetUpButton(radioButtonStimElectrical, nameof(ExperimentDefinitionSettingsViewModel.Stimulation), ExperimentDefinitionSettings.enStimulation.Electrical);
			SetUpButton(radioButtonStimLed, nameof(ExperimentDefinitionSettingsViewModel.Stimulation), ExperimentDefinitionSettings.enStimulation.LED);
			SetUpButton(radioButtonStimBoth, nameof(ExperimentDefinitionSettingsViewModel.Stimulation), ExperimentDefinitionSettings.enStimulation.Both);

			SetUpButton(radioButtonRecordSingle, nameof(ExperimentDefinitionSettingsViewModel.Recording), ExperimentDefinitionSettings.enRecording.SingleFile);
			SetUpButton(radioButtonRecordMultiple, nameof(ExperimentDefinitionSettingsViewModel.Recording), ExperimentDefinitionSettings.enRecording.MultiFile);
			
			SetUpButton(radioButtonReportNone, nameof(ExperimentDefinitionSettingsViewModel.Reporting), ExperimentDefinitionSettings.enReporting.None);
			SetUpButton(radioButtonReportPdf, nameof(ExperimentDefinitionSettingsViewModel.Reporting), ExperimentDefinitionSettings.enReporting.Pdf);
		}

		/// <summary>
		/// Connection between select radio button and the property of a viewmodel.
		/// </summary>
		/// <param name="button">The radiobutton.</param>
		/// <param name="propertyName">The name of the ViewModel property.</param>
		/// <param name="state">The specific enum corresponding to the radiobutton.</param>
		private void SetUpButton<T>(RadioButton button, string propertyName, T state)
		{
			// on update in viewmodel propertyname: convert 'state' of select button to boolean (bool value <=> buttonstate)
			Binding b = new Binding("Checked", viewModel, propertyName, true, DataSourceUpdateMode.OnPropertyChanged);
			// Format runs when the view model pushes to the control; the converter compares the
			// property's value with this button's state, and its result becomes Checked, so with
			// Cumulative stored, the Cumulative button is checked and the None and Non-Cumulative
			// buttons are not.
			b.Format += (s, e) =>
			{
				// The lambda captures this call's state, so each button compares against its own
				// enum value, not the last one set up.
				e.Value = ExperimentSettingsCustomizationConverter.IsCorrectState(e.Value, state);
			};

			// if view value changes: updates value in viewmodel propertyname
			b.Parse += ExperimentSettingsCustomizationConverter.MakeStateCheck(state);

			// add handler to callback for checking warnings
			b.BindingComplete += OnBindingComplete;

			// add bindings
			button.DataBindings.Add(b);
			// Pulls the view model value in now, overriding the Checked defaults set in the
			// designer.
			b.ReadValue();
			// Called directly because ReadValue raises CheckedChanged only when Checked actually
			// changes; a button checked in the designer and left checked would otherwise keep a
			// zero-width border.
			UpdateRadioButtonLayout(button);


		}

		private void OnBindingComplete(object sender, BindingCompleteEventArgs e)
		{
		}



		/// <summary>
		/// Raised for both the button being checked and its sibling being unchecked, so both
		/// borders are redrawn on every selection.
		/// </summary>
		private void OnRadioButtonCheckedChanged(object sender, EventArgs e)
		{
			UpdateRadioButtonLayout((RadioButton)sender);
			Console.WriteLine("button " + ((RadioButton)sender).Text + " check: " + ((RadioButton)sender).Checked);
		}

		/// <summary>
		/// The buttons use flat button appearance, so the selection is shown only by the border: 3
		/// pixels in the blue from Colors when checked, and a border size of 0 when not, which
		/// makes the black color invisible.
		/// </summary>
		private void UpdateRadioButtonLayout(RadioButton button)
		{
			if (button.Checked)
			{
				button.FlatAppearance.BorderColor = Colors.ControlIconBlue;
				button.FlatAppearance.BorderSize = 3;
			}
			else
			{
				button.FlatAppearance.BorderColor = Color.Black;
				button.FlatAppearance.BorderSize = 0;
			}
		}

		/// <summary>
		/// The header must come first because it clears the box; the descriptions then append in
		/// the order the buttons appear.
		/// </summary>
		private void OnDosingMouseEnter(object sender, EventArgs e)
		{
			AddCategoryHeader("Dosing Protocol", "The dosing protocol defines how the doses in the dilution series are applied to wells");
			AddCategoryDescription("None", "Choosing None means that no liquid handling will be done. Neither the Pipet nor the Wash-In phases will be available in the software."); 
			AddCategoryDescription("Cumulative", "Choosing the cumulative dosing protocol means that each well will receive the full dilution series, starting with the lowest concentration in the first pipet phase and increasing the concentration in each successive pipet step.");
			AddCategoryDescription("Non-Cumulative", "Choosing the non-cumulative dosing protocol means that only a single dose will be applied to each well.");
		}

		/// <summary>
		/// Replaces the whole help text, so each group box shows only its own category.
		/// </summary>
		private void AddCategoryHeader(string category, string header)
		{
			SetCategoryName(category);
			richTextBoxCategoryDescription.Clear();
			// SelectionFont before AppendText sets the font of the text appended next; after
			// Clear, the font left from an earlier bold run could otherwise carry over.
			richTextBoxCategoryDescription.SelectionFont = normalFont;
			// Appends the header, a colon and a blank line; for reporting this gives "This defines
			// whether a pdf report is created at the end of the experiment: " followed by an empty
			// line.
			richTextBoxCategoryDescription.AppendText($"{header}: " + Environment.NewLine + Environment.NewLine);
		}

		/// <summary>
		/// Writes one entry as "- name: text" plus a blank line, switching the font around the name
		/// so only it is bold; e.g. ("None", "No report is created.") gives "- None: No report is
		/// created." with "None" in bold.
		/// </summary>
		private void AddCategoryDescription(string category, string description)
		{
			richTextBoxCategoryDescription.SelectionFont = normalFont;
			richTextBoxCategoryDescription.AppendText("- ");
			richTextBoxCategoryDescription.SelectionFont = boldfont;
			richTextBoxCategoryDescription.AppendText($"{category}");
			richTextBoxCategoryDescription.SelectionFont = normalFont;
			// Font is reset to normal before the colon, so both the colon and the description that
			// follows are not bold.
			richTextBoxCategoryDescription.AppendText(": ");
			richTextBoxCategoryDescription.AppendText($"{description}" + Environment.NewLine + Environment.NewLine);
		}

		private void OnPipettingMouseEnter(object sender, EventArgs e)
		{
			AddCategoryHeader("Pipetting Procedure", "This defines whether liquid handling is performed with manual pipettes or by a MEA Xpress system");
			AddCategoryDescription("Manual", "Liquid handling has to be performed manually. Between recording phases, a dialog window will display which concentrations are needed in which wells. The experiment will continue after a manual confirmation that pipetting is finished.");
			AddCategoryDescription("MEA Xpress", "If a MEA Xpress system is used, it can perform all liquid handling automatically. Requires a connected MEA Xpress system!");
		}

		private void OnRecordingMouseEnter(object sender, EventArgs e)
		{
			AddCategoryHeader("Recording Procedure", "This defines whether all recording phases are collected in a single file or split into multiple files");
			AddCategoryDescription("Single File", "The data for all recording phases will be stored in the same file. This makes file handling easier, because there is only a single file, but for long recordings especially the *.mwd files with raw data can get very large.");
			AddCategoryDescription("Multiple Files", "The data from each recording phase is stored in its own file. This makes it possible to have smaller individual files and also to analyze only a subset of the recording phases in the Incub8-Analyzer.");
		}

		private void OnReportingMouseEnter(object sender, EventArgs e)
		{
			AddCategoryHeader("Reporting Procedure", "This defines whether a pdf report is created at the end of the experiment");
			AddCategoryDescription("None", "No report is created.");
			AddCategoryDescription("PDF Report", "At the end of the experiment, a customizable pdf report is created that contains a summary of the experiment setup, dose-reponse curves and result tables for each well.");
		}

		private void OnStimulationMouseEnter(object sender, EventArgs e)
		{
			AddCategoryHeader("Stimulation Procedure", "This defines if and what kind of stimulation is used during the experiment");
			AddCategoryDescription("None", "Neither electrical nor LED stimulation is used.");
			AddCategoryDescription("Electrical", "Voltage or current controlled electrical stimulation can be used.");
			AddCategoryDescription("LED", "LED stimulation can be used. This requires a connected MW24-opto-stim (for 24 well plates) or MW96-opto-stim (for 96 well plates) device.");
			AddCategoryDescription("Both", "Voltage or current controlled electrical stimulation and LED stimulation can be used. This requires a connected MW24-opto-stim (for 24 well plates) or MW96-opto-stim (for 96 well plates) device.");
		}

		/// <summary>
		/// The label starts hidden in the designer and is only shown once a category has been
		/// entered.
		/// </summary>
		private void SetCategoryName(string name)
		{
			this.labelCategoryName.Text = name;
			this.labelCategoryName.Visible = true;
		}

		/// <summary>
		/// With the control box turned off in the designer, this and Save are the dialog's own ways
		/// to close; each sets DialogResult before Close so ShowDialog returns it.
		/// </summary>
		private void OnButtonCancelClick(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			this.Close();
		}

		private void OnButtonSaveClick(object sender, EventArgs e)
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// components is never assigned in InitializeComponent here, so the null check keeps the
		/// call from throwing and only the base Dispose runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExperimentSettingsCustomizationDlg));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.labelExperimentName = new System.Windows.Forms.Label();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.buttonSave = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBoxReporting = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanel4 = new System.Windows.Forms.FlowLayoutPanel();
			this.radioButtonReportNone = new System.Windows.Forms.RadioButton();
			this.radioButtonReportPdf = new System.Windows.Forms.RadioButton();
			this.groupBoxRecording = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
			this.radioButtonRecordSingle = new System.Windows.Forms.RadioButton();
			this.radioButtonRecordMultiple = new System.Windows.Forms.RadioButton();
			this.groupBoxPipetting = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
			this.radioButtonPipetManual = new System.Windows.Forms.RadioButton();
			this.radioButtonPipetRobot = new System.Windows.Forms.RadioButton();
			this.groupBoxDosingProtocol = new System.Windows.Forms.GroupBox();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.radioButtonDosingNone = new System.Windows.Forms.RadioButton();
			this.radioButtonDosingCum = new System.Windows.Forms.RadioButton();
			this.radioButtonDosingNonCum = new System.Windows.Forms.RadioButton();
			this.groupBoxStimulation = new System.Windows.Forms.GroupBox();
			this.flpStimButtons = new System.Windows.Forms.FlowLayoutPanel();
			this.radioButtonStimNone = new System.Windows.Forms.RadioButton();
			this.radioButtonStimElectrical = new System.Windows.Forms.RadioButton();
			this.radioButtonStimLed = new System.Windows.Forms.RadioButton();
			this.radioButtonStimBoth = new System.Windows.Forms.RadioButton();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.labelCategoryName = new System.Windows.Forms.Label();
			this.richTextBoxCategoryDescription = new System.Windows.Forms.RichTextBox();
			this.tableLayoutPanel1.SuspendLayout();
			this.panelButtons.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBoxReporting.SuspendLayout();
			this.flowLayoutPanel4.SuspendLayout();
			this.groupBoxRecording.SuspendLayout();
			this.flowLayoutPanel3.SuspendLayout();
			this.groupBoxPipetting.SuspendLayout();
			this.flowLayoutPanel2.SuspendLayout();
			this.groupBoxDosingProtocol.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.groupBoxStimulation.SuspendLayout();
			this.flpStimButtons.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.labelExperimentName, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.panelButtons, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 3;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(892, 547);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// labelExperimentName
			// 
			this.labelExperimentName.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelExperimentName.AutoSize = true;
			this.labelExperimentName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelExperimentName.Location = new System.Drawing.Point(3, 5);
			this.labelExperimentName.Name = "labelExperimentName";
			this.labelExperimentName.Size = new System.Drawing.Size(135, 20);
			this.labelExperimentName.TabIndex = 0;
			this.labelExperimentName.Text = "Experiment Name";
			// 
			// panelButtons
			// 
			this.panelButtons.Controls.Add(this.buttonSave);
			this.panelButtons.Controls.Add(this.buttonCancel);
			this.panelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelButtons.Location = new System.Drawing.Point(3, 500);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(886, 44);
			this.panelButtons.TabIndex = 1;
			// 
			// buttonSave
			// 
			this.buttonSave.Location = new System.Drawing.Point(561, 1);
			this.buttonSave.Name = "buttonSave";
			this.buttonSave.Size = new System.Drawing.Size(109, 40);
			this.buttonSave.TabIndex = 1;
			this.buttonSave.Text = "Save";
			this.buttonSave.UseVisualStyleBackColor = true;
			this.buttonSave.Click += new System.EventHandler(this.OnButtonSaveClick);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Location = new System.Drawing.Point(676, 1);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(109, 40);
			this.buttonCancel.TabIndex = 0;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 2;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel2.Controls.Add(this.panel1, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel3, 1, 0);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 33);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(886, 461);
			this.tableLayoutPanel2.TabIndex = 2;
			// 
			// panel1
			// 
			this.panel1.AutoScroll = true;
			this.panel1.Controls.Add(this.groupBoxReporting);
			this.panel1.Controls.Add(this.groupBoxRecording);
			this.panel1.Controls.Add(this.groupBoxPipetting);
			this.panel1.Controls.Add(this.groupBoxDosingProtocol);
			this.panel1.Controls.Add(this.groupBoxStimulation);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(3, 3);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(437, 455);
			this.panel1.TabIndex = 0;
			// 
			// groupBoxReporting
			// 
			this.groupBoxReporting.Controls.Add(this.flowLayoutPanel4);
			this.groupBoxReporting.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxReporting.Location = new System.Drawing.Point(0, 360);
			this.groupBoxReporting.Name = "groupBoxReporting";
			this.groupBoxReporting.Size = new System.Drawing.Size(437, 90);
			this.groupBoxReporting.TabIndex = 9;
			this.groupBoxReporting.TabStop = false;
			this.groupBoxReporting.Text = "Reporting";
			// 
			// flowLayoutPanel4
			// 
			this.flowLayoutPanel4.Controls.Add(this.radioButtonReportNone);
			this.flowLayoutPanel4.Controls.Add(this.radioButtonReportPdf);
			this.flowLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel4.Location = new System.Drawing.Point(3, 16);
			this.flowLayoutPanel4.Name = "flowLayoutPanel4";
			this.flowLayoutPanel4.Size = new System.Drawing.Size(431, 71);
			this.flowLayoutPanel4.TabIndex = 5;
			// 
			// radioButtonReportNone
			// 
			this.radioButtonReportNone.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonReportNone.Checked = true;
			this.radioButtonReportNone.FlatAppearance.BorderSize = 0;
			this.radioButtonReportNone.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonReportNone.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Cancel_dis_32;
			this.radioButtonReportNone.Location = new System.Drawing.Point(3, 3);
			this.radioButtonReportNone.Name = "radioButtonReportNone";
			this.radioButtonReportNone.Size = new System.Drawing.Size(100, 63);
			this.radioButtonReportNone.TabIndex = 0;
			this.radioButtonReportNone.TabStop = true;
			this.radioButtonReportNone.Text = "None";
			this.radioButtonReportNone.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonReportNone.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonReportNone.UseVisualStyleBackColor = true;
			this.radioButtonReportNone.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// radioButtonReportPdf
			// 
			this.radioButtonReportPdf.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonReportPdf.FlatAppearance.BorderSize = 0;
			this.radioButtonReportPdf.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonReportPdf.Image = global::Branelor.Multiwell.GUI.Properties.Resources.PDF_file_en_32;
			this.radioButtonReportPdf.Location = new System.Drawing.Point(109, 3);
			this.radioButtonReportPdf.Name = "radioButtonReportPdf";
			this.radioButtonReportPdf.Size = new System.Drawing.Size(100, 63);
			this.radioButtonReportPdf.TabIndex = 1;
			this.radioButtonReportPdf.Text = "PDF Report";
			this.radioButtonReportPdf.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonReportPdf.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonReportPdf.UseVisualStyleBackColor = true;
			this.radioButtonReportPdf.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// groupBoxRecording
			// 
			this.groupBoxRecording.Controls.Add(this.flowLayoutPanel3);
			this.groupBoxRecording.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxRecording.Location = new System.Drawing.Point(0, 270);
			this.groupBoxRecording.Name = "groupBoxRecording";
			this.groupBoxRecording.Size = new System.Drawing.Size(437, 90);
			this.groupBoxRecording.TabIndex = 8;
			this.groupBoxRecording.TabStop = false;
			this.groupBoxRecording.Text = "Recording";
			// 
			// flowLayoutPanel3
			// 
			this.flowLayoutPanel3.Controls.Add(this.radioButtonRecordSingle);
			this.flowLayoutPanel3.Controls.Add(this.radioButtonRecordMultiple);
			this.flowLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel3.Location = new System.Drawing.Point(3, 16);
			this.flowLayoutPanel3.Name = "flowLayoutPanel3";
			this.flowLayoutPanel3.Size = new System.Drawing.Size(431, 71);
			this.flowLayoutPanel3.TabIndex = 5;
			// 
			// radioButtonRecordSingle
			// 
			this.radioButtonRecordSingle.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonRecordSingle.Checked = true;
			this.radioButtonRecordSingle.FlatAppearance.BorderSize = 0;
			this.radioButtonRecordSingle.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonRecordSingle.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Single_file_en_32;
			this.radioButtonRecordSingle.Location = new System.Drawing.Point(3, 3);
			this.radioButtonRecordSingle.Name = "radioButtonRecordSingle";
			this.radioButtonRecordSingle.Size = new System.Drawing.Size(100, 63);
			this.radioButtonRecordSingle.TabIndex = 0;
			this.radioButtonRecordSingle.TabStop = true;
			this.radioButtonRecordSingle.Text = "Single File";
			this.radioButtonRecordSingle.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonRecordSingle.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonRecordSingle.UseVisualStyleBackColor = true;
			this.radioButtonRecordSingle.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// radioButtonRecordMultiple
			// 
			this.radioButtonRecordMultiple.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonRecordMultiple.FlatAppearance.BorderSize = 0;
			this.radioButtonRecordMultiple.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonRecordMultiple.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multi_file_en_32;
			this.radioButtonRecordMultiple.Location = new System.Drawing.Point(109, 3);
			this.radioButtonRecordMultiple.Name = "radioButtonRecordMultiple";
			this.radioButtonRecordMultiple.Size = new System.Drawing.Size(100, 63);
			this.radioButtonRecordMultiple.TabIndex = 1;
			this.radioButtonRecordMultiple.Text = "Multiple Files";
			this.radioButtonRecordMultiple.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonRecordMultiple.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonRecordMultiple.UseVisualStyleBackColor = true;
			this.radioButtonRecordMultiple.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// groupBoxPipetting
			// 
			this.groupBoxPipetting.Controls.Add(this.flowLayoutPanel2);
			this.groupBoxPipetting.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxPipetting.Location = new System.Drawing.Point(0, 180);
			this.groupBoxPipetting.Name = "groupBoxPipetting";
			this.groupBoxPipetting.Size = new System.Drawing.Size(437, 90);
			this.groupBoxPipetting.TabIndex = 7;
			this.groupBoxPipetting.TabStop = false;
			this.groupBoxPipetting.Text = "Pipetting";
			// 
			// flowLayoutPanel2
			// 
			this.flowLayoutPanel2.Controls.Add(this.radioButtonPipetManual);
			this.flowLayoutPanel2.Controls.Add(this.radioButtonPipetRobot);
			this.flowLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel2.Location = new System.Drawing.Point(3, 16);
			this.flowLayoutPanel2.Name = "flowLayoutPanel2";
			this.flowLayoutPanel2.Size = new System.Drawing.Size(431, 71);
			this.flowLayoutPanel2.TabIndex = 5;
			// 
			// radioButtonPipetManual
			// 
			this.radioButtonPipetManual.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonPipetManual.Checked = true;
			this.radioButtonPipetManual.FlatAppearance.BorderSize = 0;
			this.radioButtonPipetManual.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonPipetManual.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Manual_pipetting_en_32;
			this.radioButtonPipetManual.Location = new System.Drawing.Point(3, 3);
			this.radioButtonPipetManual.Name = "radioButtonPipetManual";
			this.radioButtonPipetManual.Size = new System.Drawing.Size(100, 63);
			this.radioButtonPipetManual.TabIndex = 0;
			this.radioButtonPipetManual.TabStop = true;
			this.radioButtonPipetManual.Text = "Manual";
			this.radioButtonPipetManual.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonPipetManual.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonPipetManual.UseVisualStyleBackColor = true;
			this.radioButtonPipetManual.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// radioButtonPipetRobot
			// 
			this.radioButtonPipetRobot.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonPipetRobot.FlatAppearance.BorderSize = 0;
			this.radioButtonPipetRobot.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonPipetRobot.Image = global::Branelor.Multiwell.GUI.Properties.Resources.MEA_Xpress_en_32;
			this.radioButtonPipetRobot.Location = new System.Drawing.Point(109, 3);
			this.radioButtonPipetRobot.Name = "radioButtonPipetRobot";
			this.radioButtonPipetRobot.Size = new System.Drawing.Size(100, 63);
			this.radioButtonPipetRobot.TabIndex = 1;
			this.radioButtonPipetRobot.Text = "MEA Xpress";
			this.radioButtonPipetRobot.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonPipetRobot.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonPipetRobot.UseVisualStyleBackColor = true;
			this.radioButtonPipetRobot.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// groupBoxDosingProtocol
			// 
			this.groupBoxDosingProtocol.Controls.Add(this.flowLayoutPanel1);
			this.groupBoxDosingProtocol.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxDosingProtocol.Location = new System.Drawing.Point(0, 90);
			this.groupBoxDosingProtocol.Name = "groupBoxDosingProtocol";
			this.groupBoxDosingProtocol.Size = new System.Drawing.Size(437, 90);
			this.groupBoxDosingProtocol.TabIndex = 6;
			this.groupBoxDosingProtocol.TabStop = false;
			this.groupBoxDosingProtocol.Text = "Dosing Protocol";
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.radioButtonDosingNone);
			this.flowLayoutPanel1.Controls.Add(this.radioButtonDosingCum);
			this.flowLayoutPanel1.Controls.Add(this.radioButtonDosingNonCum);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 16);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(431, 71);
			this.flowLayoutPanel1.TabIndex = 5;
			// 
			// radioButtonDosingNone
			// 
			this.radioButtonDosingNone.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonDosingNone.FlatAppearance.BorderSize = 0;
			this.radioButtonDosingNone.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonDosingNone.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Cancel_dis_32;
			this.radioButtonDosingNone.Location = new System.Drawing.Point(3, 3);
			this.radioButtonDosingNone.Name = "radioButtonDosingNone";
			this.radioButtonDosingNone.Size = new System.Drawing.Size(100, 63);
			this.radioButtonDosingNone.TabIndex = 2;
			this.radioButtonDosingNone.Text = "None";
			this.radioButtonDosingNone.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonDosingNone.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonDosingNone.UseVisualStyleBackColor = true;
			this.radioButtonDosingNone.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// radioButtonDosingCum
			// 
			this.radioButtonDosingCum.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonDosingCum.Checked = true;
			this.radioButtonDosingCum.FlatAppearance.BorderSize = 0;
			this.radioButtonDosingCum.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonDosingCum.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Cumulative_en_32;
			this.radioButtonDosingCum.Location = new System.Drawing.Point(109, 3);
			this.radioButtonDosingCum.Name = "radioButtonDosingCum";
			this.radioButtonDosingCum.Size = new System.Drawing.Size(100, 63);
			this.radioButtonDosingCum.TabIndex = 0;
			this.radioButtonDosingCum.TabStop = true;
			this.radioButtonDosingCum.Text = "Cumulative";
			this.radioButtonDosingCum.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonDosingCum.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonDosingCum.UseVisualStyleBackColor = true;
			this.radioButtonDosingCum.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// radioButtonDosingNonCum
			// 
			this.radioButtonDosingNonCum.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonDosingNonCum.FlatAppearance.BorderSize = 0;
			this.radioButtonDosingNonCum.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonDosingNonCum.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Non_Cumulative_en_32;
			this.radioButtonDosingNonCum.Location = new System.Drawing.Point(215, 3);
			this.radioButtonDosingNonCum.Name = "radioButtonDosingNonCum";
			this.radioButtonDosingNonCum.Size = new System.Drawing.Size(100, 63);
			this.radioButtonDosingNonCum.TabIndex = 1;
			this.radioButtonDosingNonCum.Text = "Non-Cumulative";
			this.radioButtonDosingNonCum.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonDosingNonCum.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonDosingNonCum.UseVisualStyleBackColor = true;
			this.radioButtonDosingNonCum.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// groupBoxStimulation
			// 
			this.groupBoxStimulation.Controls.Add(this.flpStimButtons);
			this.groupBoxStimulation.Dock = System.Windows.Forms.DockStyle.Top;
			this.groupBoxStimulation.Location = new System.Drawing.Point(0, 0);
			this.groupBoxStimulation.Name = "groupBoxStimulation";
			this.groupBoxStimulation.Size = new System.Drawing.Size(437, 90);
			this.groupBoxStimulation.TabIndex = 5;
			this.groupBoxStimulation.TabStop = false;
			this.groupBoxStimulation.Text = "Stimulation";
			// 
			// flpStimButtons
			// 
			this.flpStimButtons.Controls.Add(this.radioButtonStimNone);
			this.flpStimButtons.Controls.Add(this.radioButtonStimElectrical);
			this.flpStimButtons.Controls.Add(this.radioButtonStimLed);
			this.flpStimButtons.Controls.Add(this.radioButtonStimBoth);
			this.flpStimButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flpStimButtons.Location = new System.Drawing.Point(3, 16);
			this.flpStimButtons.Name = "flpStimButtons";
			this.flpStimButtons.Size = new System.Drawing.Size(431, 71);
			this.flpStimButtons.TabIndex = 4;
			// 
			// radioButtonStimNone
			// 
			this.radioButtonStimNone.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonStimNone.Checked = true;
			this.radioButtonStimNone.FlatAppearance.BorderSize = 0;
			this.radioButtonStimNone.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonStimNone.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Cancel_dis_32;
			this.radioButtonStimNone.Location = new System.Drawing.Point(3, 3);
			this.radioButtonStimNone.Name = "radioButtonStimNone";
			this.radioButtonStimNone.Size = new System.Drawing.Size(100, 63);
			this.radioButtonStimNone.TabIndex = 0;
			this.radioButtonStimNone.TabStop = true;
			this.radioButtonStimNone.Text = "None";
			this.radioButtonStimNone.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonStimNone.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonStimNone.UseVisualStyleBackColor = true;
			this.radioButtonStimNone.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// radioButtonStimElectrical
			// 
			this.radioButtonStimElectrical.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonStimElectrical.FlatAppearance.BorderSize = 0;
			this.radioButtonStimElectrical.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonStimElectrical.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_stimulator_settings_en;
			this.radioButtonStimElectrical.Location = new System.Drawing.Point(109, 3);
			this.radioButtonStimElectrical.Name = "radioButtonStimElectrical";
			this.radioButtonStimElectrical.Size = new System.Drawing.Size(100, 63);
			this.radioButtonStimElectrical.TabIndex = 1;
			this.radioButtonStimElectrical.Text = "Electrical";
			this.radioButtonStimElectrical.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonStimElectrical.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonStimElectrical.UseVisualStyleBackColor = true;
			this.radioButtonStimElectrical.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// radioButtonStimLed
			// 
			this.radioButtonStimLed.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonStimLed.FlatAppearance.BorderSize = 0;
			this.radioButtonStimLed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonStimLed.Image = global::Branelor.Multiwell.GUI.Properties.Resources.OptoStim_en_32;
			this.radioButtonStimLed.Location = new System.Drawing.Point(215, 3);
			this.radioButtonStimLed.Name = "radioButtonStimLed";
			this.radioButtonStimLed.Size = new System.Drawing.Size(100, 63);
			this.radioButtonStimLed.TabIndex = 2;
			this.radioButtonStimLed.Text = "LED";
			this.radioButtonStimLed.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonStimLed.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonStimLed.UseVisualStyleBackColor = true;
			this.radioButtonStimLed.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// radioButtonStimBoth
			// 
			this.radioButtonStimBoth.Appearance = System.Windows.Forms.Appearance.Button;
			this.radioButtonStimBoth.FlatAppearance.BorderSize = 0;
			this.radioButtonStimBoth.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.radioButtonStimBoth.Image = global::Branelor.Multiwell.GUI.Properties.Resources.ElecOptoStim_en_32;
			this.radioButtonStimBoth.Location = new System.Drawing.Point(321, 3);
			this.radioButtonStimBoth.Name = "radioButtonStimBoth";
			this.radioButtonStimBoth.Size = new System.Drawing.Size(100, 63);
			this.radioButtonStimBoth.TabIndex = 3;
			this.radioButtonStimBoth.Text = "Both";
			this.radioButtonStimBoth.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.radioButtonStimBoth.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.radioButtonStimBoth.UseVisualStyleBackColor = true;
			this.radioButtonStimBoth.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
			// 
			// tableLayoutPanel3
			// 
			this.tableLayoutPanel3.ColumnCount = 1;
			this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel3.Controls.Add(this.labelCategoryName, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.richTextBoxCategoryDescription, 0, 1);
			this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel3.Location = new System.Drawing.Point(446, 3);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			this.tableLayoutPanel3.RowCount = 2;
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel3.Size = new System.Drawing.Size(437, 455);
			this.tableLayoutPanel3.TabIndex = 1;
			// 
			// labelCategoryName
			// 
			this.labelCategoryName.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.labelCategoryName.AutoSize = true;
			this.labelCategoryName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelCategoryName.Location = new System.Drawing.Point(3, 5);
			this.labelCategoryName.Name = "labelCategoryName";
			this.labelCategoryName.Size = new System.Drawing.Size(119, 20);
			this.labelCategoryName.TabIndex = 0;
			this.labelCategoryName.Text = "Category Name";
			this.labelCategoryName.Visible = false;
			// 
			// richTextBoxCategoryDescription
			// 
			this.richTextBoxCategoryDescription.BackColor = System.Drawing.Color.White;
			this.richTextBoxCategoryDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBoxCategoryDescription.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richTextBoxCategoryDescription.Location = new System.Drawing.Point(3, 33);
			this.richTextBoxCategoryDescription.Name = "richTextBoxCategoryDescription";
			this.richTextBoxCategoryDescription.ReadOnly = true;
			this.richTextBoxCategoryDescription.Size = new System.Drawing.Size(431, 419);
			this.richTextBoxCategoryDescription.TabIndex = 1;
			this.richTextBoxCategoryDescription.Text = "";
			// 
			// ExperimentSettingsCustomizationDlg
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(892, 547);
			this.ControlBox = false;
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "ExperimentSettingsCustomizationDlg";
			this.Text = "Customize Experiment Settings";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.panelButtons.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.groupBoxReporting.ResumeLayout(false);
			this.flowLayoutPanel4.ResumeLayout(false);
			this.groupBoxRecording.ResumeLayout(false);
			this.flowLayoutPanel3.ResumeLayout(false);
			this.groupBoxPipetting.ResumeLayout(false);
			this.flowLayoutPanel2.ResumeLayout(false);
			this.groupBoxDosingProtocol.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.groupBoxStimulation.ResumeLayout(false);
			this.flpStimButtons.ResumeLayout(false);
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel3.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

	}
}
