using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Multiwell.Utilities;
using Branelor.Multiwell.FileIO;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    public class PipetWizardCompoundDefinition : UserControl, IPipetWizardPage
    {
        #region Member variables

        /// <summary>
        /// The PipetAutomationSettings, that are shown/modified in this PipetWizard page
        /// </summary>
        private PipetAutomationSettings settings;


        private DilutionSeriesTextBoxControl dilutionControl;
        /// <summary>
        /// The CompoundCollectionConfigurator that is used to access the Compounds in the PipetAutomationSettings
        /// </summary>
        private CompoundCollectionConfigurator configurator;

        /// <summary>
        /// The compound that is currently selected
        /// </summary>
        private Compound selectedCompound;

        /// <summary>
        /// Variable to temporarily set all TextChanged event handers to not do anything
        /// </summary>
        private bool isInitializing;

        // fields for the IPipetWizardPage implementation
        /// <see cref="IPipetWizardPage.EvtCanContinue" />
        public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;

        /// <see cref="IPipetWizardPage.CanContinue" />
        private bool canContinue;

        /// <see cref="IPipetWizardPage.EvtIsBusy" />
        public event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;

        /// <see cref="IPipetWizardPage.IsBusy" />
        private bool isBusy;

        private bool canEditCompounds;

        /// <see cref="IPipetWizardPage.HasSuccessfullyFinished" />
        private bool hasSuccessfullyFinished;

        /// <see cref="IPipetWizardPage.CurrentDoorState" />
        private enDoorState currentDoorState;

        #endregion

        #region Properties

        /// <see cref="IPipetWizardPage.Control" />
        public Control Control { get { return this; } }

        /// <see cref="IPipetWizardPage.CanContinue" />
        public bool CanContinue
        {
            get
            {
                return canContinue;
            }
            private set
            {
                if (canContinue != value)
                {
                    canContinue = value;
                    EvtCanContinue?.Invoke(this, new WizardCanContinueEventArgs(canContinue));
                }
            }
        }

        /// <see cref="IPipetWizardPage.EvaluateCanContinue" />
        public void EvaluateCanContinue()
        {
            CanContinue = HasSuccessfullyFinished;
        }

        /// <see cref="IPipetWizardPage.IsBusy" />
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            private set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    EvtIsBusy?.Invoke(this, new WizardIsBusyEventArgs(isBusy));
                }
            }
        }

        /// <see cref="IPipetWizardPage.CurrentDoorState" />
        public enDoorState CurrentDoorState
        {
            get
            {
                return currentDoorState;
            }
            set
            {
                if (value != currentDoorState)
                {
                    currentDoorState = value;
                    EvaluateCanContinue();
                }
            }
        }

        /// <see cref="IPipetWizardPage.HasSuccessfullyFinished" />
        public bool HasSuccessfullyFinished
        {
            get
            {
                return hasSuccessfullyFinished;
            }
            set
            {
                if (value != HasSuccessfullyFinished)
                {
                    hasSuccessfullyFinished = value;
                    EvaluateCanContinue();
                }
            }
        }

        private Dictionary<int, Color> availableColors = Utils.Colors.CompoundColors();


        private ExperimentAlias aliases;

        #endregion

        #region Initialization

        /// <summary>
        /// Standard constructor
        /// </summary>
        public PipetWizardCompoundDefinition()
        {
            InitializeComponent();
            listBoxCompounds.DoubleBuffered(true);

            dilutionControl = new DilutionSeriesTextBoxControl();
            dilutionControl.Location = new Point(99, 62);
            dilutionControl.EvtDilutionSeriesChanged +=
                new EventHandler<DilutionSeriesTextBoxControl.DilutionSeriesEventArgs>(OnDilutionSeriesChanged);

            groupBoxConcentration.Controls.Add(dilutionControl);

            // we need to manually check validity since some of the
            // critical controls are disabled after initialization.
            canContinue = false;
            HasSuccessfullyFinished = false;

            this.aliases = ExperimentAliasGenerator.GetExperimentAliases(ExperimentDefinitionSettings.enExperiment.CompoundTesting);
        }

        private void OnDilutionSeriesChanged(object sender, DilutionSeriesTextBoxControl.DilutionSeriesEventArgs e)
        {
            if (selectedCompound != null)
            {
                configurator.SetAllWellSeriesForCompound(selectedCompound, e.Series);
                listBoxCompounds.Invalidate();
                HasSuccessfullyFinished = settings.Compounds.All(x => x.DilutionSeries.Count > 1);
            }
        }

        /// <summary>
        /// Sets the settings and populates the control
        /// </summary>
        /// <param name="set">the PipetAutomationSettings that are to be shown/modified in this control</param>
        public void Populate(PipetAutomationSettings set, bool doPrepare)
        {

            canEditCompounds = doPrepare;

            this.settings = set;

            configurator = new CompoundCollectionConfigurator(set);

            listBoxCompounds.Items.Clear();
            foreach (Compound cp in set.Compounds)
            {
                listBoxCompounds.Items.Add(cp);
            }
            if (set.Compounds.Count>0)
                listBoxCompounds.SelectedIndex = 0;

            nudMaxVolume.Maximum = (decimal)settings.CompoundHolder.UsableWellVolume;

            EnableButtons();
        }

        #endregion

        private void EnableButtons()
        {
            bool hasSelection = listBoxCompounds.Items.Count > 0;
            bool hasCompound = selectedCompound != null;
            groupBoxCompoundDetails.Visible = hasCompound;


            buttonAdd.Enabled = canEditCompounds;
            buttonAddControl.Enabled = canEditCompounds;
            buttonClearAll.Enabled = hasSelection && canEditCompounds;
            buttonDeleteCompound.Enabled = hasCompound && canEditCompounds;
            buttonLoadCompound.Enabled = hasCompound && canEditCompounds;
            buttonSaveCompound.Enabled = hasCompound;
            nudStockConcentration.Enabled = canEditCompounds;
            dilutionControl.Enabled = canEditCompounds;
            comboBoxConcentrationUnit.Enabled = canEditCompounds;

            nudStockConcentration.Visible = !hasCompound || !selectedCompound.IsControl;
            dilutionControl.Visible = !hasCompound || !selectedCompound.IsControl;
            groupBoxConcentration.Visible = !hasCompound || !selectedCompound.IsControl;

            bool restrictedVolume = hasCompound && !selectedCompound.HasUnrestrictedVolume;
            nudMaxVolume.Enabled = restrictedVolume;
            labelMaxVolumeUnit.Enabled = restrictedVolume;
            checkBoxUnrestrictedVolume.Enabled = true;

            // make sure that all compounds have a defined series
            HasSuccessfullyFinished = hasSelection &&
                settings.Compounds.All(x => x.DilutionSeries.Count > 1);
        }

        #region Event handlers

        private void OnNudStockConcentrationValueChanged(object sender, EventArgs e)
        {
            UpdateStockConcentration();
        }

        private void OnComboBoxConcentrationUnitSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateStockConcentration();
        }

        private void OnListBoxCompoundsSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateCompoundInfoControls();
        }

        private void OnListBoxCompoundsMeasureItem(object sender, MeasureItemEventArgs e)
        {
            e.ItemHeight = 60;
        }

        private void OnListBoxCompoundsDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
                return;

            Brush blackBrush = Brushes.Black;
            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                blackBrush = Brushes.White;

            using (Bitmap bmp = new Bitmap(e.Bounds.Width, e.Bounds.Height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                    {
                        using (SolidBrush backgroundBrush = new SolidBrush(Utils.Colors.ControlIconBlue))
                        {
                            g.FillRectangle(backgroundBrush, new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height));
                        }
                    }
                    else
                        g.FillRectangle(Brushes.White, new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height));

                    using (Font boldCompoundFont = new Font(FontFamily.GenericSansSerif, 12.0F))
                    {
                        using (Font smallFont = new Font(FontFamily.GenericSansSerif, 9.0F))
                        {
                            Compound comp = (Compound)listBoxCompounds.Items[e.Index];

                            string label = comp.CompoundID;
                            SizeF stringSize = g.MeasureString(label, boldCompoundFont);
                            RectangleF labelRect = new RectangleF(42.0f, e.Bounds.Height / 2 - stringSize.Height, stringSize.Width, stringSize.Height);
                            g.DrawString(label, boldCompoundFont, blackBrush, labelRect, StringFormat.GenericDefault);


                            if (comp.IsControl)
                                label = "Control";
                            else
                                label = comp.DilutionSeries.ToString(true);
                            stringSize = g.MeasureString(label, smallFont);
                            labelRect = new RectangleF(42.0f, e.Bounds.Height - 5 - stringSize.Height, stringSize.Width, stringSize.Height);
                            g.DrawString(label, smallFont, blackBrush, labelRect, StringFormat.GenericDefault);

                            g.DrawRectangle(Pens.Gray, new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height));

                            PointF iconLocation = new PointF(5, (float)(e.Bounds.Height / 2 - 16));

                            if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                                g.FillRectangle(Brushes.White, new RectangleF(iconLocation.X - 1f, iconLocation.Y - 1f, 34f, 34f));
                            g.DrawImage(Properties.Resources.Multiwell_experiment_en, iconLocation);

                            using (SolidBrush compoundBrush = new SolidBrush(comp.Color))
                            {
                                g.FillPolygon(compoundBrush, new PointF[] {new PointF(iconLocation.X + 10f, iconLocation.Y + 19f),
                                                                       new PointF(iconLocation.X + 21f, iconLocation.Y + 19f),
                                                                       new PointF(iconLocation.X + 26f, iconLocation.Y + 27f),
                                                                       new PointF(iconLocation.X + 5f, iconLocation.Y + 27f)});
                            }
                        }
                    }
                }

                e.Graphics.DrawImage(bmp, new PointF(e.Bounds.Left, e.Bounds.Top));
            }
        }

        private void OnButtonAddClick(object sender, EventArgs e)
        {
            Compound newComp = new Compound(configurator.NextInternalCompoundID());
            newComp.CompoundID = configurator.NextCompoundID("Compound");

            int newId = newComp.InternalCompoundID;
            if (!availableColors.ContainsKey(newId))
                newId = availableColors.First().Key;
            newComp.Color = availableColors[newId];
            newComp.UseDefaultSeries = false;
            newComp.AddWell(-1, settings.DefaultDilutionSeries);
            newComp.StockConcentration = 10000000000;


            selectedCompound = newComp;


            settings.Compounds.Add(newComp);
            listBoxCompounds.Items.Add(newComp);
            listBoxCompounds.SelectedItem = newComp;
            EnableButtons();
        }

        private void OnButtonAddControlClick(object sender, EventArgs e)
        {
            Compound newComp = new Compound(configurator.NextInternalCompoundID());
            newComp.CompoundID = configurator.NextCompoundID("Compound");

            int newId = newComp.InternalCompoundID;
            if (!availableColors.ContainsKey(newId))
                newId = availableColors.First().Key;
            newComp.Color = availableColors[newId];
            newComp.UseDefaultSeries = false;
            newComp.StockConcentration = 10000000000;
            DilutionSeries singleCompoundSeries = new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Numeric);
            singleCompoundSeries.Add(newComp.StockConcentration);
            newComp.AddWell(-1, singleCompoundSeries);
            newComp.IsControl = true;

            selectedCompound = newComp;

            settings.Compounds.Add(newComp);
            listBoxCompounds.Items.Add(newComp);
            listBoxCompounds.SelectedItem = newComp;
            EnableButtons();
        }

        private void OnButtonDeleteCompoundClick(object sender, EventArgs e)
        {
            if (selectedCompound != null)
            {
                int selIdx = listBoxCompounds.SelectedIndex;
                settings.Compounds.Remove(selectedCompound);
                listBoxCompounds.Items.Remove(selectedCompound);

                if (listBoxCompounds.Items.Count > 0)
                    listBoxCompounds.SelectedIndex = Math.Max(0, Math.Min(listBoxCompounds.Items.Count - 1, selIdx));
                EnableButtons();
            }
        }

        private void OnButtonLoadCompoundClick(object sender, EventArgs e)
        {
            if (selectedCompound != null)
            {
                CompoundMeta selCompound = SelectCompoundFromDatabase();
                if (selCompound != null)
                {
                    string newID = selCompound.CompoundID;
                    if (CompoundIdExists(newID))
                    {
                        MessageBox.Show(
                        "A " + this.aliases.Compound + " with an identical ID has already been defined. Please choose another " + this.aliases.Compound + " ID.",
                        "Conflicting " + this.aliases.Compound + " IDs");
                        newID = selectedCompound.CompoundID;
                    }

                    if (selCompound.Series != null)
                    {
                        selectedCompound.UseDefaultSeries = false;
                        selectedCompound.CopyFromDatabaseCompound(selCompound);

                        // when we are in concentration also update it for all other wells the same series
                        if (settings.CumulativeDilutionSeries)
                            configurator.SetAllWellSeriesForCompound(selectedCompound, selCompound.Series);
                    }
                    else
                    {
                        selectedCompound.CompoundName = selCompound.CompoundName;
                        selectedCompound.Medium = selCompound.Medium;
                        selectedCompound.Notes = selCompound.Notes;
                    }
                    selectedCompound.CompoundID = newID;
                    UpdateCompoundInfoControls();
                }
            }

            
        }

        private bool CompoundIdExists(string compoundID)
        {
            foreach (Compound comp in settings.Compounds)
            {
                if ((comp.CompoundID == compoundID && comp.InternalCompoundID != selectedCompound.InternalCompoundID)
                    || compoundID == aliases.NoCompound)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Open a dialog to let the user select a compound from the database
        /// </summary>
        CompoundMeta SelectCompoundFromDatabase()
        {
            using (var dlg = new CompoundSelectionDlg(ExperimentDefinitionSettings.enExperiment.CompoundTesting))
            {
                dlg.Initialize(settings.CompoundsInDatabase);
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    return dlg.SelectedCompound;
                }
            }
            return null;
        }

        private async void OnButtonSaveCompoundClick(object sender, EventArgs e)
        {
            await Task.Run(new Action(WriteCompoundToDatabase));
        }


        void WriteCompoundToDatabase()
        {
            if (selectedCompound != null)
            {
                if (CompoundIsNotInDatabase(selectedCompound))
                {
                    settings.CompoundsInDatabase.Add(CompoundMeta.FromCompound(selectedCompound));
                    try
                    {
                        CompoundFileIO.WriteCompounds(settings.CompoundsInDatabase, "");
                        ShowInformation(
                            "Successfully saved " + aliases.Compound + " to database!",
                            "Save successful");
                    }
                    catch (Exception ex)
                    {
                        ShowErrorMessage(
                            "Error writing " + aliases.Compound + " to database:\n\n" + ex.Message,
                            "Error writing to database");
                    }
                }
                else
                {
                    ShowInformation(
                            aliases.Compound + " already exists in database!",
                            "Saving not necessary");
                }
            }
        }

        bool CompoundIsNotInDatabase(Compound currentCompound)
        {
            return settings.CompoundsInDatabase.TrueForAll(x =>
            {
                if (x.CompoundID == currentCompound.CompoundID &&
                    x.CompoundName == currentCompound.CompoundName &&
                    x.Medium == currentCompound.Medium &&
                    x.Notes == currentCompound.Notes)
                {
                    if (x.Series != null || currentCompound.DilutionSeries == null)
                    {
                        return x.Series != null && !x.Series.Equals(currentCompound.DilutionSeries);
                    }
                    return true;
                }

                else return true;
            });
        }

        void ShowErrorMessage(string message, string title)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowMessage(ShowErrorMessage), message, title);
                return;
            }

            MessageBox.Show(
               message,
               title,
               MessageBoxButtons.OK,
               MessageBoxIcon.Error);
        }

        void ShowInformation(string message, string title)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateShowMessage(ShowInformation), message, title);
                return;
            }
            MessageBox.Show(
                message,
                title,
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void OnButtonClearAllClick(object sender, EventArgs e)
        {
            selectedCompound = null;
            listBoxCompounds.Items.Clear();
            settings.Compounds.Clear();
            EnableButtons();
        }

        private void OnTextBoxCompoundIDTextChanged(object sender, EventArgs e)
        {
            if (selectedCompound != null)
            {
                if (!CompoundIdExists(textBoxCompoundID.Text) && !string.IsNullOrEmpty(textBoxCompoundID.Text))
                    selectedCompound.CompoundID = textBoxCompoundID.Text;

                listBoxCompounds.Invalidate();
            }
        }

        private void OnTextBoxCompoundIDValidating(object sender, CancelEventArgs e)
        {
            string newID = textBoxCompoundID.Text.Trim();
            if (CompoundIdExists(newID))
            {
                MessageBox.Show(
                    "A " + this.aliases.Compound + " with an identical ID has already been defined. Please choose another " + this.aliases.Compound + " ID.",
                    "Conflicting " + this.aliases.Compound + " IDs");
                if (selectedCompound != null)
                    textBoxCompoundID.Text = selectedCompound.CompoundID;
                e.Cancel = true;
            }
            if (string.IsNullOrEmpty(newID))
            {
                MessageBox.Show(
                    "The " + this.aliases.Compound + " ID cannot be empty, please enter a valid ID",
                    "Empty " + this.aliases.Compound + " ID");
                if (selectedCompound != null)
                    textBoxCompoundID.Text = configurator.NextCompoundID("Compound");
                e.Cancel = true;
            }
        }

        private void OnTextBoxCompoundNameTextChanged(object sender, EventArgs e)
        {
            if (selectedCompound != null)
                selectedCompound.CompoundName = textBoxCompoundName.Text;
        }

        private void OnTextBoxCompoundMediumTextChanged(object sender, EventArgs e)
        {
            if (selectedCompound != null)
                selectedCompound.Medium = textBoxCompoundMedium.Text;
        }

        private void OnTextBoxCompoundNotesTextChanged(object sender, EventArgs e)
        {
            if (selectedCompound != null)
                selectedCompound.Notes = textBoxCompoundNotes.Text;
        }


        private void OnNudStockConcentrationValidating(object sender, CancelEventArgs e)
        {
            if (string.IsNullOrEmpty(nudStockConcentration.Text))
                nudStockConcentration.Text = nudStockConcentration.Value.ToString(CultureInfo.InvariantCulture);
            e.Cancel = !CheckStockConcentration();
        }

        private void OnComboBoxConcentrationUnitValidating(object sender, CancelEventArgs e)
        {
            e.Cancel = !CheckStockConcentration();
        }



        private void OnCheckBoxUnrestrictedVolumeCheckedChanged(object sender, EventArgs e)
        {
            if (selectedCompound != null)
            {
                if (checkBoxUnrestrictedVolume.Checked)
                {
                    selectedCompound.MaxVolume = -1;

                    labelMaxVolumeUnit.Enabled = false;
                    nudMaxVolume.Enabled = false;
                }
                else
                {
                    selectedCompound.MaxVolume = (long)nudMaxVolume.Value;

                    labelMaxVolumeUnit.Enabled = true;
                    nudMaxVolume.Enabled = true;
                }
            }
        }


        private void OnNudMaxVolumeValueChanged(object sender, EventArgs e)
        {
            if (selectedCompound != null && !selectedCompound.HasUnrestrictedVolume)
                selectedCompound.MaxVolume = (long)nudMaxVolume.Value;
        }

        #endregion

        #region Utility Functions

        void UpdateStockConcentration()
        {
            if (selectedCompound == null || isInitializing)
                return;

            long newValueInPicoMolar = GetConcentration(nudStockConcentration, comboBoxConcentrationUnit);
            if (selectedCompound.IsControl)
            {
                selectedCompound.StockConcentration = newValueInPicoMolar;
            }
            else if (newValueInPicoMolar >= selectedCompound.DilutionSeries.Max(x => x.DoseInPicoMole))
            {
                selectedCompound.StockConcentration = newValueInPicoMolar;
            }
            else
            {
                MessageBox.Show("Stock Concentration can't be smaller than the maximum concentration in the " + this.aliases.SeriesSingular + "!",
                    "Invalid Stock Concentration",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }


        long GetConcentration(NumericUpDown nud, ComboBox unitBox)
        {
            long newValue = (long)nud.Value;
            return (long)Math.Pow(10, 3 * unitBox.SelectedIndex) * newValue;
        }



        void UpdateCompoundInfoControls()
        {
            if (listBoxCompounds.SelectedIndex < 0)
            {
                selectedCompound = null;
            }
            else
            {
                // prevent the next step to call all the 
                // event handlers the TextChanged events have
                isInitializing = true;

                selectedCompound = (Compound)listBoxCompounds.SelectedItem;
                textBoxCompoundID.Text = selectedCompound.CompoundID;
                textBoxCompoundName.Text = selectedCompound.CompoundName;
                textBoxCompoundMedium.Text = selectedCompound.Medium;
                textBoxCompoundNotes.Text = selectedCompound.Notes;

                dilutionControl.SetSeries(selectedCompound.DilutionSeries);

                int unitSelection = (int)(Math.Log10(selectedCompound.StockConcentration) / 3);
                unitSelection = Math.Max(0, Math.Min(comboBoxConcentrationUnit.Items.Count - 1, unitSelection));
                comboBoxConcentrationUnit.SelectedIndex = unitSelection;
                nudStockConcentration.Value =
                    (decimal)(long)((double)selectedCompound.StockConcentration / Math.Pow(10, 3 * unitSelection));

                isInitializing = false;

                if (selectedCompound.HasUnrestrictedVolume)
                {
                    checkBoxUnrestrictedVolume.Checked = true;
                    nudMaxVolume.SafeSetValue((decimal)settings.CompoundHolder.UsableWellVolume);
                }
                else
                {
                    nudMaxVolume.SafeSetValue(selectedCompound.MaxVolume);
                    checkBoxUnrestrictedVolume.Checked = false;
                }

                bool isControl = selectedCompound.IsControl;
                groupBoxConcentration.Visible = !isControl;
                groupBoxCompoundDetails.Text = isControl ? "Control Compound Details" : "Compound Details";
            }

            EnableButtons();

        }

        private bool CheckStockConcentration()
        {
            if (selectedCompound != null && !isInitializing && !selectedCompound.IsControl)
            {
                long newValueInPicoMolar = GetConcentration(nudStockConcentration, comboBoxConcentrationUnit);
                if (newValueInPicoMolar < selectedCompound.DilutionSeries.Max(x => x.DoseInPicoMole))
                {
                    MessageBox.Show("Stock Concentration can't be smaller than the maximum concentration in the " + this.aliases.SeriesSingular + "!",
                        "Invalid Stock Concentration",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region IPipetWizardPage Implementation

        public void SetControlSeries()
        {
            configurator.UpdateDilutionSeriesForControlCompounds();
        }

        #endregion

        #region Inner Types
        delegate void DelegateShowMessage(string message, string title);

        #endregion

        #region Component Designer generated code

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Button buttonClearAll;
        private Button buttonSaveCompound;
        private Button buttonLoadCompound;
        private Button buttonDeleteCompound;
        private Button buttonAdd;
        private ListBox listBoxCompounds;
        private GroupBox groupBoxCompoundDetails;
        private ComboBox comboBoxConcentrationUnit;
        private NumericUpDown nudStockConcentration;
        private Label labelStockConcentration;
        private TextBox textBoxCompoundNotes;
        private Label label3;
        private Label label2;
        private TextBox textBoxCompoundMedium;
        private TextBox textBoxCompoundName;
        private TextBox textBoxCompoundID;
        private Label labelNewCompoundID;
        private Label label1;
        private Label labelDilutionSeries;
        private ToolTip toolTip1;
        private CheckBox checkBoxUnrestrictedVolume;
        private Label labelMaxVolumeUnit;
        private NumericUpDown nudMaxVolume;
        private Label label6;
        private Button buttonAddControl;
        private TableLayoutPanel tableLayoutPanel2;
        private Panel panel2;
        private GroupBox groupBoxConcentration;
        private GroupBox groupBoxVolume;
        private GroupBox groupBoxMisc;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                dilutionControl?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panel1 = new Panel();
            this.buttonAddControl = new Button();
            this.buttonClearAll = new Button();
            this.buttonSaveCompound = new Button();
            this.buttonLoadCompound = new Button();
            this.buttonDeleteCompound = new Button();
            this.buttonAdd = new Button();
            this.listBoxCompounds = new ListBox();
            this.groupBoxCompoundDetails = new GroupBox();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.panel2 = new Panel();
            this.textBoxCompoundID = new TextBox();
            this.labelNewCompoundID = new Label();
            this.groupBoxConcentration = new GroupBox();
            this.labelStockConcentration = new Label();
            this.nudStockConcentration = new NumericUpDown();
            this.comboBoxConcentrationUnit = new ComboBox();
            this.labelDilutionSeries = new Label();
            this.groupBoxVolume = new GroupBox();
            this.label6 = new Label();
            this.checkBoxUnrestrictedVolume = new CheckBox();
            this.nudMaxVolume = new NumericUpDown();
            this.labelMaxVolumeUnit = new Label();
            this.groupBoxMisc = new GroupBox();
            this.textBoxCompoundMedium = new TextBox();
            this.textBoxCompoundNotes = new TextBox();
            this.label1 = new Label();
            this.label3 = new Label();
            this.textBoxCompoundName = new TextBox();
            this.label2 = new Label();
            this.toolTip1 = new ToolTip(this.components);
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBoxCompoundDetails.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBoxConcentration.SuspendLayout();
            ((ISupportInitialize)(this.nudStockConcentration)).BeginInit();
            this.groupBoxVolume.SuspendLayout();
            ((ISupportInitialize)(this.nudMaxVolume)).BeginInit();
            this.groupBoxMisc.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.listBoxCompounds, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.groupBoxCompoundDetails, 2, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new Size(858, 478);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.buttonAddControl);
            this.panel1.Controls.Add(this.buttonClearAll);
            this.panel1.Controls.Add(this.buttonSaveCompound);
            this.panel1.Controls.Add(this.buttonLoadCompound);
            this.panel1.Controls.Add(this.buttonDeleteCompound);
            this.panel1.Controls.Add(this.buttonAdd);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(407, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(44, 452);
            this.panel1.TabIndex = 0;
            // 
            // buttonAddControl
            // 
            this.buttonAddControl.Image = Properties.Resources.Multiwell_add_control;
            this.buttonAddControl.Location = new Point(3, 64);
            this.buttonAddControl.Name = "buttonAddControl";
            this.buttonAddControl.Size = new Size(38, 38);
            this.buttonAddControl.TabIndex = 3;
            this.toolTip1.SetToolTip(this.buttonAddControl, "Add a new Control");
            this.buttonAddControl.UseVisualStyleBackColor = true;
            this.buttonAddControl.Click += new EventHandler(this.OnButtonAddControlClick);
            // 
            // buttonClearAll
            // 
            this.buttonClearAll.Enabled = false;
            this.buttonClearAll.Image = Properties.Resources.Multiwell_delete_all_compounds;
            this.buttonClearAll.Location = new Point(3, 286);
            this.buttonClearAll.Name = "buttonClearAll";
            this.buttonClearAll.Size = new Size(38, 38);
            this.buttonClearAll.TabIndex = 4;
            this.toolTip1.SetToolTip(this.buttonClearAll, "Delete all Compounds");
            this.buttonClearAll.UseVisualStyleBackColor = true;
            this.buttonClearAll.Click += new EventHandler(this.OnButtonClearAllClick);
            // 
            // buttonSaveCompound
            // 
            this.buttonSaveCompound.Enabled = false;
            this.buttonSaveCompound.Image = Properties.Resources.Multiwell_compounds_save;
            this.buttonSaveCompound.Location = new Point(3, 217);
            this.buttonSaveCompound.Name = "buttonSaveCompound";
            this.buttonSaveCompound.Size = new Size(38, 38);
            this.buttonSaveCompound.TabIndex = 3;
            this.toolTip1.SetToolTip(this.buttonSaveCompound, "Store the selected Compound in the database");
            this.buttonSaveCompound.UseVisualStyleBackColor = true;
            this.buttonSaveCompound.Click += new EventHandler(this.OnButtonSaveCompoundClick);
            // 
            // buttonLoadCompound
            // 
            this.buttonLoadCompound.Image = Properties.Resources.Multiwell_compounds_load;
            this.buttonLoadCompound.Location = new Point(3, 173);
            this.buttonLoadCompound.Name = "buttonLoadCompound";
            this.buttonLoadCompound.Size = new Size(38, 38);
            this.buttonLoadCompound.TabIndex = 2;
            this.toolTip1.SetToolTip(this.buttonLoadCompound, "Load a Compound from the database");
            this.buttonLoadCompound.UseVisualStyleBackColor = true;
            this.buttonLoadCompound.Click += new EventHandler(this.OnButtonLoadCompoundClick);
            // 
            // buttonDeleteCompound
            // 
            this.buttonDeleteCompound.Enabled = false;
            this.buttonDeleteCompound.Image = Properties.Resources.Multiwell_delete_compound;
            this.buttonDeleteCompound.Location = new Point(3, 107);
            this.buttonDeleteCompound.Name = "buttonDeleteCompound";
            this.buttonDeleteCompound.Size = new Size(38, 38);
            this.buttonDeleteCompound.TabIndex = 1;
            this.toolTip1.SetToolTip(this.buttonDeleteCompound, "Remove the selected Compound");
            this.buttonDeleteCompound.UseVisualStyleBackColor = true;
            this.buttonDeleteCompound.Click += new EventHandler(this.OnButtonDeleteCompoundClick);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Image = Properties.Resources.Multiwell_add_compound;
            this.buttonAdd.Location = new Point(3, 21);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(38, 38);
            this.buttonAdd.TabIndex = 0;
            this.toolTip1.SetToolTip(this.buttonAdd, "Add a new Compound");
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.OnButtonAddClick);
            // 
            // listBoxCompounds
            // 
            this.listBoxCompounds.Dock = DockStyle.Fill;
            this.listBoxCompounds.DrawMode = DrawMode.OwnerDrawVariable;
            this.listBoxCompounds.FormattingEnabled = true;
            this.listBoxCompounds.Location = new Point(3, 3);
            this.listBoxCompounds.Name = "listBoxCompounds";
            this.listBoxCompounds.Size = new Size(398, 452);
            this.listBoxCompounds.TabIndex = 1;
            this.listBoxCompounds.DrawItem += new DrawItemEventHandler(this.OnListBoxCompoundsDrawItem);
            this.listBoxCompounds.MeasureItem += new MeasureItemEventHandler(this.OnListBoxCompoundsMeasureItem);
            this.listBoxCompounds.SelectedIndexChanged += new EventHandler(this.OnListBoxCompoundsSelectedIndexChanged);
            // 
            // groupBoxCompoundDetails
            // 
            this.groupBoxCompoundDetails.Controls.Add(this.tableLayoutPanel2);
            this.groupBoxCompoundDetails.Dock = DockStyle.Fill;
            this.groupBoxCompoundDetails.Location = new Point(457, 3);
            this.groupBoxCompoundDetails.Name = "groupBoxCompoundDetails";
            this.groupBoxCompoundDetails.Size = new Size(398, 452);
            this.groupBoxCompoundDetails.TabIndex = 2;
            this.groupBoxCompoundDetails.TabStop = false;
            this.groupBoxCompoundDetails.Text = "Compound Details";
            this.groupBoxCompoundDetails.Visible = false;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Controls.Add(this.panel2, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.groupBoxConcentration, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.groupBoxVolume, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.groupBoxMisc, 0, 3);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(3, 16);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 4;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 130F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 80F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new Size(392, 433);
            this.tableLayoutPanel2.TabIndex = 25;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.textBoxCompoundID);
            this.panel2.Controls.Add(this.labelNewCompoundID);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(3, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(386, 64);
            this.panel2.TabIndex = 0;
            // 
            // textBoxCompoundID
            // 
            this.textBoxCompoundID.Location = new Point(44, 23);
            this.textBoxCompoundID.Name = "textBoxCompoundID";
            this.textBoxCompoundID.Size = new Size(336, 20);
            this.textBoxCompoundID.TabIndex = 6;
            this.toolTip1.SetToolTip(this.textBoxCompoundID, "The compound ID. This has to be unique for each compound");
            this.textBoxCompoundID.TextChanged += new EventHandler(this.OnTextBoxCompoundIDTextChanged);
            this.textBoxCompoundID.Validating += new CancelEventHandler(this.OnTextBoxCompoundIDValidating);
            // 
            // labelNewCompoundID
            // 
            this.labelNewCompoundID.AutoSize = true;
            this.labelNewCompoundID.Location = new Point(17, 26);
            this.labelNewCompoundID.Name = "labelNewCompoundID";
            this.labelNewCompoundID.Size = new Size(21, 13);
            this.labelNewCompoundID.TabIndex = 5;
            this.labelNewCompoundID.Text = "ID:";
            // 
            // groupBoxConcentration
            // 
            this.groupBoxConcentration.Controls.Add(this.labelStockConcentration);
            this.groupBoxConcentration.Controls.Add(this.nudStockConcentration);
            this.groupBoxConcentration.Controls.Add(this.comboBoxConcentrationUnit);
            this.groupBoxConcentration.Controls.Add(this.labelDilutionSeries);
            this.groupBoxConcentration.Dock = DockStyle.Fill;
            this.groupBoxConcentration.Location = new Point(3, 73);
            this.groupBoxConcentration.Name = "groupBoxConcentration";
            this.groupBoxConcentration.Size = new Size(386, 124);
            this.groupBoxConcentration.TabIndex = 24;
            this.groupBoxConcentration.TabStop = false;
            this.groupBoxConcentration.Text = "Concentration";
            // 
            // labelStockConcentration
            // 
            this.labelStockConcentration.Location = new Point(17, 23);
            this.labelStockConcentration.Name = "labelStockConcentration";
            this.labelStockConcentration.Size = new Size(77, 36);
            this.labelStockConcentration.TabIndex = 7;
            this.labelStockConcentration.Text = "Stock Concentration:";
            // 
            // nudStockConcentration
            // 
            this.nudStockConcentration.Location = new Point(98, 32);
            this.nudStockConcentration.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.nudStockConcentration.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudStockConcentration.Name = "nudStockConcentration";
            this.nudStockConcentration.Size = new Size(78, 20);
            this.nudStockConcentration.TabIndex = 8;
            this.nudStockConcentration.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudStockConcentration.ValueChanged += new EventHandler(this.OnNudStockConcentrationValueChanged);
            this.nudStockConcentration.Validating += new CancelEventHandler(this.OnNudStockConcentrationValidating);
            // 
            // comboBoxConcentrationUnit
            // 
            this.comboBoxConcentrationUnit.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxConcentrationUnit.FormattingEnabled = true;
            this.comboBoxConcentrationUnit.Items.AddRange(new object[] { "pM", "nM", "µM", "mM" });
            this.comboBoxConcentrationUnit.Location = new Point(182, 32);
            this.comboBoxConcentrationUnit.Name = "comboBoxConcentrationUnit";
            this.comboBoxConcentrationUnit.Size = new Size(52, 21);
            this.comboBoxConcentrationUnit.TabIndex = 9;
            this.comboBoxConcentrationUnit.SelectedIndexChanged += new EventHandler(this.OnComboBoxConcentrationUnitSelectedIndexChanged);
            this.comboBoxConcentrationUnit.Validating += new CancelEventHandler(this.OnComboBoxConcentrationUnitValidating);
            // 
            // labelDilutionSeries
            // 
            this.labelDilutionSeries.Location = new Point(16, 60);
            this.labelDilutionSeries.Name = "labelDilutionSeries";
            this.labelDilutionSeries.Size = new Size(77, 32);
            this.labelDilutionSeries.TabIndex = 10;
            this.labelDilutionSeries.Text = "Dilution Series:";
            // 
            // groupBoxVolume
            // 
            this.groupBoxVolume.Controls.Add(this.label6);
            this.groupBoxVolume.Controls.Add(this.checkBoxUnrestrictedVolume);
            this.groupBoxVolume.Controls.Add(this.nudMaxVolume);
            this.groupBoxVolume.Controls.Add(this.labelMaxVolumeUnit);
            this.groupBoxVolume.Dock = DockStyle.Fill;
            this.groupBoxVolume.Location = new Point(3, 203);
            this.groupBoxVolume.Name = "groupBoxVolume";
            this.groupBoxVolume.Size = new Size(386, 74);
            this.groupBoxVolume.TabIndex = 25;
            this.groupBoxVolume.TabStop = false;
            this.groupBoxVolume.Text = "Volume";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new Point(26, 23);
            this.label6.Name = "label6";
            this.label6.Size = new Size(68, 13);
            this.label6.TabIndex = 17;
            this.label6.Text = "Max Volume:";
            // 
            // checkBoxUnrestrictedVolume
            // 
            this.checkBoxUnrestrictedVolume.AutoSize = true;
            this.checkBoxUnrestrictedVolume.Checked = true;
            this.checkBoxUnrestrictedVolume.CheckState = CheckState.Checked;
            this.checkBoxUnrestrictedVolume.Location = new Point(99, 47);
            this.checkBoxUnrestrictedVolume.Name = "checkBoxUnrestrictedVolume";
            this.checkBoxUnrestrictedVolume.Size = new Size(83, 17);
            this.checkBoxUnrestrictedVolume.TabIndex = 20;
            this.checkBoxUnrestrictedVolume.Text = "Unrestricted";
            this.toolTip1.SetToolTip(this.checkBoxUnrestrictedVolume, "Uncheck this to specify the maximum available volume\r\nfor the compound. Otherwise, the software assumes that \r\nthere is enough of the compound available to fill its tube\r\nin the compound holder.");
            this.checkBoxUnrestrictedVolume.UseVisualStyleBackColor = true;
            this.checkBoxUnrestrictedVolume.CheckedChanged += new EventHandler(this.OnCheckBoxUnrestrictedVolumeCheckedChanged);
            // 
            // nudMaxVolume
            // 
            this.nudMaxVolume.Location = new Point(99, 21);
            this.nudMaxVolume.Maximum = new decimal(new int[] { 100000, 0, 0, 0 });
            this.nudMaxVolume.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudMaxVolume.Name = "nudMaxVolume";
            this.nudMaxVolume.Size = new Size(78, 20);
            this.nudMaxVolume.TabIndex = 18;
            this.toolTip1.SetToolTip(this.nudMaxVolume, "Define the available volume of the compound");
            this.nudMaxVolume.Value = new decimal(new int[] { 10000, 0, 0, 0 });
            this.nudMaxVolume.ValueChanged += new EventHandler(this.OnNudMaxVolumeValueChanged);
            // 
            // labelMaxVolumeUnit
            // 
            this.labelMaxVolumeUnit.AutoSize = true;
            this.labelMaxVolumeUnit.Location = new Point(177, 23);
            this.labelMaxVolumeUnit.Name = "labelMaxVolumeUnit";
            this.labelMaxVolumeUnit.Size = new Size(15, 13);
            this.labelMaxVolumeUnit.TabIndex = 19;
            this.labelMaxVolumeUnit.Text = "µl";
            // 
            // groupBoxMisc
            // 
            this.groupBoxMisc.Controls.Add(this.textBoxCompoundMedium);
            this.groupBoxMisc.Controls.Add(this.textBoxCompoundNotes);
            this.groupBoxMisc.Controls.Add(this.label1);
            this.groupBoxMisc.Controls.Add(this.label3);
            this.groupBoxMisc.Controls.Add(this.textBoxCompoundName);
            this.groupBoxMisc.Controls.Add(this.label2);
            this.groupBoxMisc.Dock = DockStyle.Fill;
            this.groupBoxMisc.Location = new Point(3, 283);
            this.groupBoxMisc.Name = "groupBoxMisc";
            this.groupBoxMisc.Size = new Size(386, 147);
            this.groupBoxMisc.TabIndex = 26;
            this.groupBoxMisc.TabStop = false;
            this.groupBoxMisc.Text = "Miscellaneous";
            // 
            // textBoxCompoundMedium
            // 
            this.textBoxCompoundMedium.Location = new Point(99, 55);
            this.textBoxCompoundMedium.Name = "textBoxCompoundMedium";
            this.textBoxCompoundMedium.Size = new Size(281, 20);
            this.textBoxCompoundMedium.TabIndex = 14;
            this.textBoxCompoundMedium.TextChanged += new EventHandler(this.OnTextBoxCompoundMediumTextChanged);
            // 
            // textBoxCompoundNotes
            // 
            this.textBoxCompoundNotes.Location = new Point(99, 81);
            this.textBoxCompoundNotes.Multiline = true;
            this.textBoxCompoundNotes.Name = "textBoxCompoundNotes";
            this.textBoxCompoundNotes.ScrollBars = ScrollBars.Vertical;
            this.textBoxCompoundNotes.Size = new Size(281, 66);
            this.textBoxCompoundNotes.TabIndex = 16;
            this.textBoxCompoundNotes.TextChanged += new EventHandler(this.OnTextBoxCompoundNotesTextChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(47, 32);
            this.label1.Name = "label1";
            this.label1.Size = new Size(38, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Name:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(47, 81);
            this.label3.Name = "label3";
            this.label3.Size = new Size(38, 13);
            this.label3.TabIndex = 15;
            this.label3.Text = "Notes:";
            // 
            // textBoxCompoundName
            // 
            this.textBoxCompoundName.Location = new Point(99, 29);
            this.textBoxCompoundName.Name = "textBoxCompoundName";
            this.textBoxCompoundName.Size = new Size(281, 20);
            this.textBoxCompoundName.TabIndex = 12;
            this.textBoxCompoundName.TextChanged += new EventHandler(this.OnTextBoxCompoundNameTextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(38, 58);
            this.label2.Name = "label2";
            this.label2.Size = new Size(47, 13);
            this.label2.TabIndex = 13;
            this.label2.Text = "Medium:";
            // 
            // PipetWizardCompoundDefinition
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "PipetWizardCompoundDefinition";
            this.Size = new Size(858, 478);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.groupBoxCompoundDetails.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.groupBoxConcentration.ResumeLayout(false);
            ((ISupportInitialize)(this.nudStockConcentration)).EndInit();
            this.groupBoxVolume.ResumeLayout(false);
            this.groupBoxVolume.PerformLayout();
            ((ISupportInitialize)(this.nudMaxVolume)).EndInit();
            this.groupBoxMisc.ResumeLayout(false);
            this.groupBoxMisc.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
