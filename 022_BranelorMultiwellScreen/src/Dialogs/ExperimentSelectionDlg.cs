/*
 * Builds its experiment list from the view model's predefined experiments, binds it to a list box
 * and keeps the view model's selection in step with the list. Initialize is called after
 * construction to pass in the current experiment and the LED and liquid availability, and to
 * preselect the experiment type and application. On OK it returns a new
 * ExperimentDefinitionSettings copied either from the experiment given to Initialize, if its type
 * is still selected, or from the predefined template, with the chosen application set on it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Converter;
using Branelor.Multiwell.Settings;
using Branelor.MultiwellScreen.ViewModels;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Lets the user choose the application (cardio or neuro) and one of the predefined
    /// experiments. Without OK, SelectedApplication stays Undefined, which callers take as
    /// cancelled.
    /// </summary>
    public class ExperimentSelectionDlg : Form
    {
        private readonly ExperimentSelectionViewModel viewModel = new ExperimentSelectionViewModel();
        /// <summary>
        /// Null when Initialize was given none or was not called; reused on OK only while its type
        /// is still the selected one.
        /// </summary>
        private ExperimentDefinitionSettings initialExperiment;

        private RadioButton radioButtonCardio;
        private RadioButton radioButtonNeuro;
        private ListBox listBoxExperiments;
        private Label labelDescription;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// Stays null unless OK was pressed.
        /// </summary>
        public ExperimentDefinitionSettings SelectedExperiment { get; private set; }

        public MultiwellSettings.enApplication SelectedApplication { get; private set; } = MultiwellSettings.enApplication.Undefined;

        public ExperimentSelectionDlg()
        {
            InitializeComponent();
            // Read before DataSource is set: binding can select the first item and fire the
            // selection handler, which overwrites viewModel.SelectedExperiment, so the value is
            // saved here and restored below.
            ExperimentDefinitionSettings.enExperiment selected = viewModel.SelectedExperiment;
            listBoxExperiments.DataSource = viewModel.PredefinedExperiments.Keys.ToList();
            // Restoring the item fires the selection handler again, which also fills the
            // description label.
            listBoxExperiments.SelectedItem = selected;
        }

        /// <summary>
        /// experiment may be null; otherwise its type and application are preselected, and it is
        /// given back unchanged when its type is kept.
        /// </summary>
        public void Initialize(ExperimentDefinitionSettings experiment, bool ledAvailable, bool liquidAvailable)
        {
            initialExperiment = experiment;
            viewModel.UpdateAvailability(ledAvailable, liquidAvailable);
            if (experiment != null)
            {
                // A type outside the predefined keys leaves the earlier selection, so OK normally
                // uses a template for it instead of this experiment.
                if (viewModel.PredefinedExperiments.ContainsKey(experiment.Experiment))
                {
                    viewModel.SelectedExperiment = experiment.Experiment;
                    listBoxExperiments.SelectedItem = experiment.Experiment;
                }
                // When false, Cardio keeps its designer default; when true, Cardio is unchecked
                // because both radio buttons share the form as container.
                radioButtonNeuro.Checked = experiment.Application == MultiwellSettings.enApplication.Neuro;
            }
        }

        private void OnListBoxExperimentsFormat(object sender, ListControlConvertEventArgs e)
        {
            // Only the shown text changes; SelectedItem stays the enum value that the selection
            // handler pattern-matches.
            e.Value = ExperimentSettingsConverter.ExperimentToString(e.ListItem);
        }

        private void OnListBoxExperimentsSelectedIndexChanged(object sender, EventArgs e)
        {
            // A null or non-enum selection, as during rebinding, is ignored and the description is
            // left unchanged.
            if (listBoxExperiments.SelectedItem is ExperimentDefinitionSettings.enExperiment experiment)
            {
                viewModel.SelectedExperiment = experiment;
                labelDescription.Text = ExperimentSettingsConverter.ExperimentToDescription(experiment);
            }
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            // Keeping the type keeps the caller's edited experiment; changing it starts from the
            // predefined template.
            ExperimentDefinitionSettings source = initialExperiment != null && initialExperiment.Experiment == viewModel.SelectedExperiment
                ? initialExperiment
                : viewModel.PredefinedExperiments[viewModel.SelectedExperiment];
            SelectedApplication = radioButtonNeuro.Checked ? MultiwellSettings.enApplication.Neuro : MultiwellSettings.enApplication.Cardio;
            SelectedExperiment = new ExperimentDefinitionSettings();
            SelectedExperiment.Copy(source, true);
            SelectedExperiment.Application = SelectedApplication;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Cancel closes through its DialogResult alone, leaving SelectedApplication Undefined;
        /// Enter goes to OnButtonOKClick through AcceptButton.
        /// </summary>
        private void InitializeComponent()
        {
            radioButtonCardio = new RadioButton();
            radioButtonNeuro = new RadioButton();
            listBoxExperiments = new ListBox();
            labelDescription = new Label();
            buttonOK = new Button();
            buttonCancel = new Button();
            SuspendLayout();
            // 
            // radioButtonCardio
            // 
            radioButtonCardio.Checked = true;
            radioButtonCardio.Location = new Point(12, 12);
            radioButtonCardio.Name = "radioButtonCardio";
            radioButtonCardio.Size = new Size(150, 24);
            radioButtonCardio.Text = "Cardiomyocytes";
            // 
            // radioButtonNeuro
            // 
            radioButtonNeuro.Location = new Point(170, 12);
            radioButtonNeuro.Name = "radioButtonNeuro";
            radioButtonNeuro.Size = new Size(150, 24);
            radioButtonNeuro.Text = "Neurons";
            // 
            // listBoxExperiments
            // 
            listBoxExperiments.FormattingEnabled = true;
            listBoxExperiments.Location = new Point(12, 45);
            listBoxExperiments.Name = "listBoxExperiments";
            listBoxExperiments.Size = new Size(250, 160);
            listBoxExperiments.Format += OnListBoxExperimentsFormat;
            listBoxExperiments.SelectedIndexChanged += OnListBoxExperimentsSelectedIndexChanged;
            // 
            // labelDescription
            // 
            labelDescription.Location = new Point(272, 45);
            labelDescription.Name = "labelDescription";
            labelDescription.Size = new Size(250, 160);
            // 
            // buttonOK
            // 
            buttonOK.Location = new Point(366, 215);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new Size(75, 23);
            buttonOK.Text = "OK";
            buttonOK.Click += OnButtonOKClick;
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new Point(447, 215);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new Size(75, 23);
            buttonCancel.Text = "Cancel";
            // 
            // ExperimentSelectionDlg
            // 
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(534, 250);
            Controls.Add(radioButtonCardio);
            Controls.Add(radioButtonNeuro);
            Controls.Add(listBoxExperiments);
            Controls.Add(labelDescription);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ExperimentSelectionDlg";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Define Experiment";
            ResumeLayout(false);
        }
    }
}
