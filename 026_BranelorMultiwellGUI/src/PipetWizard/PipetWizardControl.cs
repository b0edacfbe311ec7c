using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Properties;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Pipet.Calibration;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Tools;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    public class PipetWizardControl : Form, IMessageFilter
    {
        private delegate void DelegateShowPages();
        private delegate void DelegateEnable(bool enable);
        private delegate void DelegateSetRunState(
            enProtocolRunState state, string stateMessage, enDoorState doorState);
        private delegate void SetVisibilityOfLabelCloseDoorDelegate();
        private delegate Task CreateCurrentPageDelegate();

        private enum enWizardPage
        {
            Settings,
            Compounds,
            Wells,
            Scripts,
            LabwarePrepare,
            CalibratePrepare,
            RunPrepare,
            LabwareApply,
            CalibrateApply,
            Finish
        }

        private class PipetWizardPageInfo
        {
            public IPipetWizardPage Control { get; }

            public PictureBox NavigationButton { get; }

            public Label NavigationLabel { get; }
            #region Properties
            public bool Enabled { get; }
            #endregion // Properties

            public PipetWizardPageInfo(PictureBox navigationButton, Label navigationLabel, IPipetWizardPage control, bool enabled)
            {
                NavigationButton = navigationButton;
                NavigationLabel = navigationLabel;
                Control = control;
                Enabled = enabled;
            }
        }

        private readonly PipetWizardViewModel vm;

        private readonly Dictionary<enWizardPage, PipetWizardPageInfo> pages = new Dictionary<enWizardPage, PipetWizardPageInfo>();

        private readonly List<enWizardPage> shownPages = new List<enWizardPage>();

        private enWizardPage currentPage;

        private enWizardPage lastPage;

        private IPipetWizardPage currentPageControl;

        private readonly List<string> editorKeywords;

        private CalibrationManager calibrationManager;

        private string currentStateMessage;

        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panelTopButtons;
        private Panel panelBottomButtons;
        private Button buttonCancel;
        private Button buttonBack;
        private Button buttonNext;
        private CheckBox checkBoxAdvanced;
        private Button buttonLoad;
        private Button buttonSave;
        private Button buttonHardwareInfo;
        private ToolTip toolTip1;
        private Button buttonViewHelp;
        private Label labelCloseDoor;

        private event Action<enDoorState> EvtRobotDoorStateChanged;

        public PipetWizardControl(PipetWizardViewModel viewModel, List<string> editorKeywords)
        {
            this.vm = viewModel;
            this.vm.EvtProtocolSimulationFinished += this.OnScriptSimulationFinished;
            this.vm.EvtUpdateMeaWellAllocation += this.OnUpdateMeaWellAllocation;
            this.vm.EvtMeaPlateState += this.OnMeaPlateStateChanged;
            this.vm.EvtLabwareCalibrationData += this.OnLabwareCalibrationData;
            this.editorKeywords = editorKeywords;
            this.InitializeComponent();
            this.CreateControls();
            // Robot states come from the state check's thread at any time: the pages they update
            // must exist first.
            this.vm.EvtRobotStateChanged += this.OnRobotStateChanged;
            this.currentPage = enWizardPage.Settings;
            this.lastPage = enWizardPage.Settings;
            Application.AddMessageFilter(this);
            this.CreateCurrentPage();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            this.checkBoxAdvanced.Checked = this.vm.Settings.AdvancedMode;
        }

        private void CreateControls()
        {
            var settingPage = new PipetWizardSettingsPage();
            settingPage.EvtLoadSettings += this.OnSettingsPageLoadEarlierSettings;
            settingPage.EvtPrepareApplyConfig += this.OnSettingsPagePrepareApplyConfig;

            var compoundDefinitionPage = new PipetWizardCompoundDefinition();
            
            var wellAllocationPage = new PipetWizardWellAllocation();
            wellAllocationPage.EvtAllocateWells += this.OnAllocateMeaWells;

            var scriptPage = new PipetWizardPipetScripts();
            scriptPage.EvtSavePlates += this.OnSavePlates;

            var prepLabwarePage = new PipetWizardPrepLabware();
            prepLabwarePage.EvtSavePlates += this.OnSavePlates;

            var calibratePage = new PipetWizardCalibratePage();
            calibratePage.EvtRequestCalibrationData += this.OnCalibratePageRequestCalibrationData;
            calibratePage.EvtCalibrationOffsetsReset += this.OnCalibratePageCalibrationResetOffsets;

            var preparePage = new PipetWizardPreparePage();
            preparePage.EvtPreparationControl += this.OnPrepareCommand;

            var applabwarePage = new PipetWizardAppLabware();

            var calibrateAppPage = new PipetWizardCalibratePage();
            calibrateAppPage.EvtEjectInsertPlate += this.OnCalibratePageEjectInsertPlate;
            calibrateAppPage.EvtRequestCalibrationData += this.OnCalibratePageRequestCalibrationData;
            calibrateAppPage.EvtCalibrationOffsetsReset += this.OnCalibratePageCalibrationResetOffsets;

            var finishPage = new PipetWizardFinishPage();

            var (buttonSettings, labelSettings) = this.CreateButton("Settings", enWizardPage.Settings);
            var (buttonCompounds, labelCompounds) = this.CreateButton("Compounds", enWizardPage.Compounds);
            var (buttonWells, labelWells) = this.CreateButton("Wells", enWizardPage.Wells);
            var (buttonScripts, labelScripts) = this.CreateButton("Script", enWizardPage.Scripts);
            var (buttonLabwarePrep, labelLabwarePrep) = this.CreateButton("Labware Prep", enWizardPage.LabwarePrepare);
            var (buttonCalibratePrep, labelCalibratePrep) = this.CreateButton("Calibrate Prep", enWizardPage.CalibratePrepare);
            var (buttonPrepare, labelPrepare) = this.CreateButton("Run Prep", enWizardPage.RunPrepare);
            var (buttonLabwareApp, labelLabwareApp) = this.CreateButton("Labware App", enWizardPage.LabwareApply);
            var (buttonCalibrateApp, labelCalibrateApp) = this.CreateButton("Calibrate App", enWizardPage.CalibrateApply);
            var (buttonFinish, labelFinish) = this.CreateButton("Finish", enWizardPage.Finish);

            buttonCompounds.Controls.Add(buttonSettings);
            buttonWells.Controls.Add(buttonCompounds);
            buttonScripts.Controls.Add(buttonWells);
            buttonLabwarePrep.Controls.Add(buttonScripts);
            buttonCalibratePrep.Controls.Add(buttonLabwarePrep);
            buttonPrepare.Controls.Add(buttonCalibratePrep);
            buttonLabwareApp.Controls.Add(buttonPrepare);
            buttonCalibrateApp.Controls.Add(buttonLabwareApp);
            buttonFinish.Controls.Add(buttonCalibrateApp);
            this.panelTopButtons.Controls.Add(buttonFinish);

            this.pages[enWizardPage.Settings] = new PipetWizardPageInfo(buttonSettings, labelSettings, settingPage, true);
            this.pages[enWizardPage.Compounds] = new PipetWizardPageInfo(buttonCompounds, labelCompounds, compoundDefinitionPage, false);
            this.pages[enWizardPage.Wells] = new PipetWizardPageInfo(buttonWells, labelWells, wellAllocationPage, false);
            this.pages[enWizardPage.Scripts] = new PipetWizardPageInfo(buttonScripts, labelScripts, scriptPage, false);
            this.pages[enWizardPage.LabwarePrepare] = new PipetWizardPageInfo(buttonLabwarePrep, labelLabwarePrep, prepLabwarePage, false);
            this.pages[enWizardPage.CalibratePrepare] = new PipetWizardPageInfo(buttonCalibratePrep, labelCalibratePrep, calibratePage, false);
            this.pages[enWizardPage.RunPrepare] = new PipetWizardPageInfo(buttonPrepare, labelPrepare, preparePage, false);
            this.pages[enWizardPage.LabwareApply] = new PipetWizardPageInfo(buttonLabwareApp, labelLabwareApp, applabwarePage, false);
            this.pages[enWizardPage.CalibrateApply] = new PipetWizardPageInfo(buttonCalibrateApp, labelCalibrateApp, calibrateAppPage, false);
            this.pages[enWizardPage.Finish] = new PipetWizardPageInfo(buttonFinish, labelFinish, finishPage, false);

            this.ShowPages();
        }

        private void OnSavePlates(object sender, PipetWizardPrepAllocation.SavePlatesEventArgs e)
        {
            this.vm.SavePlates(e.FileName);
        }

        private void OnSettingsPagePrepareApplyConfig(object sender, PipetWizardSettingsPage.PrepareApplyConfigEventArgs e)
        {
            this.vm.WizardPreparesDilutionSeries = e.DoPrepare;
            this.vm.WizardPreparesMeaExperiment = e.DoApply;
            this.ShowPages();
        }

        private async void OnSettingsPageLoadEarlierSettings(object sender, EventArgs e)
        {
            var (result, path) = await this.LoadSettingsFile();
            ((PipetWizardSettingsPage)this.pages[enWizardPage.Settings].Control).ShowPipetSettingsLoadResult(path, result);
        }

        /// <summary>
        /// Creates a new custom button for the wizard's header.
        /// </summary>
        /// <param name="text">Text of the button.</param>
        /// <param name="page">Page that is associated with this button.</param>
        /// <returns>Created button.</returns>
        private (PictureBox, Label) CreateButton(string text, enWizardPage page)
        {
            var pictureBox = new PictureBox
            {
                Text = text,
                ForeColor = Color.White,
                BackColor = Color.Transparent,
                Enabled = true,
                Tag = page,
                SizeMode = PictureBoxSizeMode.StretchImage,
                Image = Resources.Wizard_button_dis
            };
            pictureBox.MouseEnter += this.OnPictureBoxMouseEnter;
            pictureBox.MouseLeave += this.OnPictureBoxMouseLeave;
            pictureBox.Click += this.OnPictureBoxClick;

            var index = (int)page;
            var buttonWidth = 100;
            var overhead = 15;
            var width = buttonWidth + (index * (buttonWidth - overhead));
            pictureBox.Size = new Size(width, 36);
            pictureBox.Padding = new Padding(width - buttonWidth, 0, 0, 0);
            pictureBox.Location = new Point(0, 0);

            var label = new Label();
            label.Text = text;
            label.Anchor = AnchorStyles.None;
            label.BackColor = Color.Transparent;
            label.Size = TextRenderer.MeasureText(text, label.Font);
            label.Location = new Point(width - buttonWidth + (buttonWidth - label.Width) / 2 + 5, (36 - label.Height) / 2);
            label.MouseEnter += this.OnLabelMouseEnter;
            label.MouseLeave += this.OnLabelMouseLeave;
            label.Click += this.OnLabelClick;
            label.Tag = page;
            pictureBox.Controls.Add(label);

            return (pictureBox, label);
        }

        private void OnLabelMouseEnter(object sender, EventArgs e)
        {
            if (sender is Label label)
            {
                var page = (enWizardPage)label.Tag;
                if (this.pages[page].Enabled)
                {
                    SetButtonEnableDisableImage(this.pages[page].NavigationButton, true);
                }
            }
        }

        private void OnLabelMouseLeave(object sender, EventArgs e)
        {
            if (sender is Label label)
            {
                var page = (enWizardPage)label.Tag;
                if (this.pages[page].Enabled)
                {
                    SetButtonEnableDisableImage(this.pages[page].NavigationButton, true);
                }
            }
        }

        private async void OnLabelClick(object sender, EventArgs e)
        {
            if (sender is Label label)
            {
                var page = (enWizardPage)label.Tag;
                if (this.pages[page].Enabled)
                {
                    this.lastPage = this.currentPage;
                    this.currentPage = page;
                    await this.CreateCurrentPage();
                }
            }
        }

        private async void OnPictureBoxClick(object sender, EventArgs e)
        {
            if (sender is PictureBox pictureBox)
            {
                var page = (enWizardPage)pictureBox.Tag;
                if (this.pages[page].Enabled)
                {
                    this.lastPage = this.currentPage;
                    this.currentPage = page;
                    await this.CreateCurrentPage();
                }
            }
        }

        /// <summary>
        /// Creates the current page.
        /// </summary>
        private async Task CreateCurrentPage()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new CreateCurrentPageDelegate(this.CreateCurrentPage));
                return;
            }

            if (this.currentPageControl != null)
            {
                if (this.currentPageControl is PipetWizardSettingsPage settingsPage)
                {
                    settingsPage.SaveCustomSnippets();
                }
                else if (this.currentPageControl is PipetWizardCalibratePage calibratePage)
                {
                    this.SetBusyState(true);
                    await calibratePage.FinishCalibration();
                    this.SetBusyState(false);
                }
                else if (this.currentPageControl is PipetWizardCompoundDefinition compDef)
                {
                    compDef.SetControlSeries();
                }
                this.currentPageControl.EvtCanContinue -= this.OnPageCanContinueChanged;
                this.currentPageControl.EvtIsBusy -= this.OnPageIsBusyChanged;
                this.tableLayoutPanel1.Controls.Remove(this.currentPageControl.Control);
            }


            switch (this.currentPage)
            {
                case enWizardPage.Settings:
                    ((PipetWizardSettingsPage)this.pages[this.currentPage].Control).Populate(
                        this.vm.Settings,
                        this.editorKeywords,
                        this.vm.AllowApply,
                        this.vm.SnippetHandler);
                    break;
                case enWizardPage.Compounds:
                    ((PipetWizardCompoundDefinition)this.pages[this.currentPage].Control).Populate(
                        this.vm.Settings,
                        this.vm.WizardPreparesDilutionSeries);
                    break;
                case enWizardPage.Wells:
                    ((PipetWizardWellAllocation)this.pages[this.currentPage].Control).Populate(
                        this.vm.Settings,
                        this.vm.Plate.PlateLayout,
                        this.vm.WizardPreparesDilutionSeries,
                        this.vm.InsertedPlate);
                    break;
                case enWizardPage.Scripts:
                    if (this.vm.Settings.AdvancedMode && this.lastPage < this.currentPage)
                    {
                        var protocolResult = this.vm.CreateProtocols(this.vm.Plate.PlateLayout, this.vm.WizardPreparesDilutionSeries);
                        if (protocolResult == null || !protocolResult.IsOK())
                        {
                            await this.HandleScriptCreationError(protocolResult);
                            return;
                        }
                    }
                    ((PipetWizardPipetScripts)this.pages[this.currentPage].Control).Populate(
                        this.vm.Settings,
                        this.editorKeywords,
                        this.vm.Plate.PlateLayout,
                        this.vm.WizardPreparesDilutionSeries,
                        this.vm.WizardPreparesMeaExperiment);
                    break;
                case enWizardPage.LabwarePrepare:
                    if (this.lastPage < this.currentPage)
                    {
                        if (!this.vm.Settings.AdvancedMode)
                        {
                            var protocolResult = this.vm.CreateProtocols(this.vm.Plate.PlateLayout, this.vm.WizardPreparesDilutionSeries);
                            if (protocolResult == null || !protocolResult.IsOK())
                            {
                                await this.HandleScriptCreationError(protocolResult);
                                return;
                            }
                        }
                        ((PipetWizardPrepLabware)this.pages[this.currentPage].Control).ShowUploadStarted();
                        this.vm.SimulateProtocol("Preparation", this.vm.Settings.PreparationScript, isPreparation: true);
                    }
                    ((PipetWizardPrepLabware)this.pages[this.currentPage].Control).Populate(this.vm.Settings, this.vm.Plate);
                    break;
                case enWizardPage.CalibratePrepare:
                    this.calibrationManager.Initialize();
                    ((PipetWizardCalibratePage)this.pages[this.currentPage].Control).Populate(this.vm.Settings, this.calibrationManager, isPrep: true);
                    break;
                case enWizardPage.RunPrepare:
                    ((PipetWizardPreparePage)this.pages[this.currentPage].Control).SetState(
                        PipetWizardPreparePage.enPrepareState.NotRunning, this.vm.CurrentDoorState, this.currentStateMessage);
                    break;
                case enWizardPage.LabwareApply:
                    if (this.lastPage < this.currentPage)
                    {
                        ((PipetWizardAppLabware)this.pages[this.currentPage].Control).ShowUploadStarted();
                        this.vm.SimulateProtocol("Application", this.vm.Settings.ApplicationScript, isPreparation: false);
                    }
                    ((PipetWizardAppLabware)this.pages[this.currentPage].Control).Populate(this.vm.Settings, this.vm.Plate);
                    break;
                case enWizardPage.CalibrateApply:
                    this.calibrationManager.Initialize();
                    ((PipetWizardCalibratePage)this.pages[this.currentPage].Control).Populate(this.vm.Settings, this.calibrationManager, false);
                    ((PipetWizardCalibratePage)this.pages[this.currentPage].Control).SetMeaPlateInserted(this.vm.HasInsertedPlate, this.vm.InsertedPlate);
                    break;
                case enWizardPage.Finish:
                    ((PipetWizardFinishPage)this.pages[this.currentPage].Control).Populate(this.vm.Settings, this.vm.WizardPreparesDilutionSeries && !this.vm.WizardPreparesMeaExperiment);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (this.currentPage == enWizardPage.Finish)
            {
                this.buttonNext.Text = !this.vm.WizardPreparesMeaExperiment || !this.vm.AllowApply ? "Save && Quit" : "Return to " + Application.ProductName;
                toolTip1.SetToolTip(
                    this.buttonNext,
                    !this.vm.WizardPreparesMeaExperiment || !this.vm.AllowApply  ? "Save Configuration to File and Quit Wizard" : $"Quit Wizard and Return to {Application.ProductName}");
            }
            else
            {
                this.buttonNext.Text = "Next";
                toolTip1.SetToolTip(
                    this.buttonNext,
                    "Go to the next step");
            }
            this.currentPageControl = this.pages[this.currentPage].Control;
            this.SetBusyState(this.currentPageControl.IsBusy);
            this.currentPageControl.EvtCanContinue += this.OnPageCanContinueChanged;
            this.currentPageControl.EvtIsBusy += this.OnPageIsBusyChanged;
            this.currentPageControl.Control.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Controls.Add(this.currentPageControl.Control, 0, 1);

            this.EnableButtonsForCurrentPage();
            this.SetVisibilityOfLabelCloseDoor();
        }

        private async Task HandleScriptCreationError(ResultTuple result)
        {
            MessageBox.Show("Error creating pipet scripts: " + Environment.NewLine + Environment.NewLine + result?.Message,
                "Script Creation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            this.currentPage = this.lastPage;
            await this.CreateCurrentPage();
        }

        private void OnPageIsBusyChanged(object sender, WizardIsBusyEventArgs e)
        {
            this.SetBusyState(e.IsBusy);
        }

        private void OnPageCanContinueChanged(object sender, WizardCanContinueEventArgs e)
        {
            this.SetButtonNextEnabled(e.CanContinue);
        }

        /// <summary>
        /// Sets the "Next"-button enabled state.
        /// </summary>
        /// <param name="enable">Flag to specify if the button shall be enabled.</param>
        private void SetButtonNextEnabled(bool enable)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateEnable(this.SetButtonNextEnabled), enable);
                return;
            }
            this.buttonNext.Enabled = enable || this.currentPage == enWizardPage.Finish || this.currentPage == enWizardPage.CalibrateApply;
        }

        /// <summary>
        /// Event handler for event when mouse left a page button.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Data of the event.</param>
        private void OnPictureBoxMouseLeave(object sender, EventArgs e)
        {
            if (sender is PictureBox pictureBox)
            {
                var page = (enWizardPage)pictureBox.Tag;
                if (this.pages[page].Enabled)
                {
                    SetButtonEnableDisableImage(pictureBox, true, true);
                }
            }
        }

        /// <summary>
        /// Event handler for event when mouse entered a page button.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Data of the event.</param>
        private void OnPictureBoxMouseEnter(object sender, EventArgs e)
        {
            if (sender is PictureBox pictureBox)
            {
                var page = (enWizardPage)pictureBox.Tag;
                if (this.pages[page].Enabled)
                {
                    SetButtonEnableDisableImage(pictureBox, true);
                }
            }
        }

        /// <summary>
        /// Sets the image of the button depending on the state.
        /// </summary>
        /// <param name="box">Button to set image for.</param>
        /// <param name="enabled">Flag to specify if the button shall be enabled or disabled.</param>
        /// <param name="isLeaving">Flag to determine if this is called from mouse leave event.</param>
        private static void SetButtonEnableDisableImage(PictureBox box, bool enabled, bool isLeaving = false)
        {
            if (enabled)
            {
                var mousePosition = box.PointToClient(Cursor.Position);
                if (box.ClientRectangle.Contains(mousePosition) && !isLeaving)
                {
                    box.Image = Resources.Wizard_button_over;
                    box.ForeColor = Color.Black;
                    return;
                }
                box.Image = Resources.Wizard_button_en;
                box.ForeColor = Color.White;
            }
            else
            {
                box.Image = Resources.Wizard_button_dis;
                box.ForeColor = Color.DimGray;
            }
        }

        /// <summary>
        /// Event handler for Next-button click event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Data of the event.</param>
        private async void OnButtonNextClick(object sender, EventArgs e)
        {
            this.lastPage = this.currentPage;
            var index = this.shownPages.IndexOf(this.currentPage);
            if (this.shownPages.Count > index + 1)
            {
                this.currentPage = this.shownPages[index + 1];
            }
            else
            {
                if (!this.vm.WizardPreparesMeaExperiment || !this.vm.AllowApply)
                {
                    this.SaveSettingsToFile();
                }
                this.DialogResult = DialogResult.OK;
            }
            await this.CreateCurrentPage();
        }

        private void SaveSettingsToFile()
        {
            using (var dlg = new SaveFileDialog())
            {
                dlg.Filter = "XML Files (*.xml)|*.xml";
                dlg.Title = "Select Location for Pipet Settings";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    this.vm.Settings.WriteToFile(dlg.FileName);
                }
            }
        }

        /// <summary>
        /// Event handler for back-button click event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Data of the event.</param>
        private async void OnButtonBackClick(object sender, EventArgs e)
        {
            this.lastPage = this.currentPage;
            var index = this.shownPages.IndexOf(this.currentPage);
            if (index > 0)
            {
                this.currentPage = this.shownPages[index - 1];
            }
            await this.CreateCurrentPage();
        }

        /// <summary>
        /// Disables all buttons on this page.
        /// </summary>
        private void DisableButtonsForCurrentPage()
        {
            var controls = this.pages.Values.ToList();
            foreach (var pageInfo in controls)
            {
                EnableButton(pageInfo.NavigationButton, false);
            }

            this.buttonNext.Enabled = false;
        }

        /// <summary>
        /// Enables all buttons on this page.
        /// </summary>
        private void EnableButtonsForCurrentPage()
        {
            var controls = this.pages.Values.ToList();
            foreach (var pageInfo in controls)
            {
                EnableButton(pageInfo.NavigationButton);
            }

            this.buttonNext.Enabled = this.currentPageControl?.CanContinue ?? false;
            this.buttonCancel.Enabled = this.currentPage != enWizardPage.Finish;
        }

        /// <summary>
        /// Enables or disables the given button depending on the current page.
        /// Enables all prior buttons and disables all following buttons.
        /// </summary>
        /// <param name="box">Button to enable or disable.</param>
        private void EnableButton(PictureBox box)
        {
            if (box.Tag is enWizardPage page)
            {
                var enabled = page <= this.currentPage;
                EnableButton(box, enabled);
            }
        }

        /// <summary>
        /// Enables or disables the given button.
        /// </summary>
        /// <param name="box">Button to enable or disable.</param>
        /// <param name="enabled">Flag to specify if the button shall be enabled.</param>
        private void EnableButton(PictureBox box, bool enabled)
        {
            if (box.Tag is enWizardPage page)
            {
                this.pages[page] = new PipetWizardPageInfo(this.pages[page].NavigationButton, this.pages[page].NavigationLabel, this.pages[page].Control, enabled);
                SetButtonEnableDisableImage(box, this.pages[page].Enabled);
            }
        }

        /// <summary>
        /// Event handler for cancel-button click event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Data of the event.</param>
        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Event handler for advanced mode check box check changed event.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Data of the event.</param>
        private void OnCheckBoxAdvancedCheckedChanged(object sender, EventArgs e)
        {
            this.vm.Settings.AdvancedMode = this.checkBoxAdvanced.Checked;
            if (this.pages.ContainsKey(enWizardPage.Settings))
            {
                if (this.pages[enWizardPage.Settings].Control is PipetWizardSettingsPage page)
                {
                    page.UpdateAdvancedMode();
                }
            }
            this.ShowPages();
        }

        private void OnScriptSimulationFinished(object sender, PipetWizardViewModel.ProtocolSimulationFinishedEventArgs e)
        {
            // The robot's answer comes on another thread, and can come before the page it is for
            // has become the current page: it is handled on the UI thread, after the page switch.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<PipetWizardViewModel.ProtocolSimulationFinishedEventArgs>(this.OnScriptSimulationFinished), sender, e);
                return;
            }
            this.calibrationManager = e.CalibrationManager;
            if (this.currentPageControl is PipetWizardPrepLabware prepPage)
            {
                prepPage.Populate(this.vm.Settings, this.vm.Plate);
                prepPage.ShowUploadFinished(e.Result);
            }
            else if (this.currentPageControl is PipetWizardAppLabware appPage)
            {
                appPage.Populate(this.vm.Settings, this.vm.Plate);
                appPage.ShowUploadFinished(e.Result);
            }
        }

        private void OnAllocateMeaWells(object sender, PipetWizardWellAllocation.WellAllocationEventArgs e)
        {
            if (this.vm.Plate.PlateLayout != e.Layout)
            {
                this.vm.Plate.Initialize(e.Layout);
            }
            this.vm.AllocateMeaWells(e);
        }

        private void OnPrepareCommand(
           object sender,
           PipetWizardPreparePage.PreparationControlEventArgs e)
        {
            this.vm.ExecuteCommand(e);
        }

        private void OnUpdateMeaWellAllocation(object sender, EventArgs e)
        {
            if (this.pages.ContainsKey(enWizardPage.Wells))
            {
                if (this.pages[enWizardPage.Wells].Control is PipetWizardWellAllocation page)
                {
                    page.UpdateVisualization();
                }
            }
        }

        private void SetBusyState(bool isBusy)
        {
            if (this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateEnable(this.SetBusyState), isBusy);
                return;
            }

            this.buttonBack.Enabled = !isBusy;
            this.buttonLoad.Enabled = !isBusy;
            this.buttonSave.Enabled = !isBusy;
            this.buttonCancel.Enabled = !isBusy && this.currentPage != enWizardPage.Finish;
            if (isBusy)
            {
                this.DisableButtonsForCurrentPage();
            }
            else
            {
                this.EnableButtonsForCurrentPage();
            }

            this.SetVisibilityOfLabelCloseDoor();
        }

        #region Fill pipet communication and door button label

        private void OnRobotStateChanged(object sender, RobotStateCheck.RobotStateEventArgs e)
        {
            this.SetProtocolRunState(e.State.ProtocolRunState, e.State.ProtocolRunMessage, e.State.DoorState);

            foreach (var key in Enum.GetValues(typeof(enWizardPage)).Cast<enWizardPage>())
            {
                if (this.pages.ContainsKey(key))
                {
                    this.pages[key].Control.CurrentDoorState = e.State.DoorState;
                }
            }
            this.SetVisibilityOfLabelCloseDoor();
            this.vm.CurrentDoorState = e.State.DoorState;
            this.EvtRobotDoorStateChanged?.Invoke(e.State.DoorState);
        }

        private void SetVisibilityOfLabelCloseDoor()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SetVisibilityOfLabelCloseDoorDelegate(this.SetVisibilityOfLabelCloseDoor));
                return;
            }

            if (!this.pages[this.currentPage].Control.IsBusy && this.currentPage == enWizardPage.CalibratePrepare)
            {
                if (this.pages[this.currentPage].Control is PipetWizardCalibratePage calibratePage)
                {
                    if (calibratePage.HasSuccessfullyFinished)
                    {
                        this.labelCloseDoor.Visible = this.vm.CurrentDoorState == enDoorState.Open;
                    }
                    else
                    {
                        this.labelCloseDoor.Visible = false;
                    }
                }
            }
            else
            {
                this.labelCloseDoor.Visible = false;
            }
        }

        private void SetProtocolRunState(enProtocolRunState state, string stateMessage, enDoorState doorState)
        {
            if (this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetRunState(this.SetProtocolRunState), state, stateMessage, doorState);
                return;
            }
            this.vm.CurrentDoorState = doorState;
            this.currentStateMessage = stateMessage;
            var wasBusy = this.pages[this.currentPage].Control.IsBusy;
            this.SetBusyState(state == enProtocolRunState.Paused || state == enProtocolRunState.Running || wasBusy);
            if (this.currentPageControl is PipetWizardPreparePage preparePage)
            {
                switch (state)
                {
                    case enProtocolRunState.NotRunning:
                    case enProtocolRunState.WaitingForStart:
                    case enProtocolRunState.WaitingForUpload:
                        preparePage.SetState(PipetWizardPreparePage.enPrepareState.NotRunning, doorState, stateMessage);
                        break;
                    case enProtocolRunState.Paused:
                    case enProtocolRunState.WaitingForInput:
                        preparePage.SetState(PipetWizardPreparePage.enPrepareState.Paused, doorState, stateMessage);
                        break;
                    case enProtocolRunState.Running:
                        preparePage.SetState(PipetWizardPreparePage.enPrepareState.Running, doorState, stateMessage);
                        break;
                    case enProtocolRunState.Finished:
                        preparePage.SetState(PipetWizardPreparePage.enPrepareState.Finished, doorState, stateMessage);
                        preparePage.SetPreparationResult(ResultTuple.CreateOkTuple());
                        break;
                    case enProtocolRunState.Error:
                        preparePage.SetState(PipetWizardPreparePage.enPrepareState.Error, doorState, stateMessage);
                        preparePage.SetPreparationResult(ResultTuple.CreateFailTuple("Error during preparation: " + stateMessage));
                        break;
                    case enProtocolRunState.Cancelled:
                        preparePage.SetState(PipetWizardPreparePage.enPrepareState.Cancelled, doorState, stateMessage);
                        preparePage.SetPreparationResult(ResultTuple.CreateFailTuple("Preparation cancelled!"));
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(state), state, null);
                }
            }
            else if (this.currentPageControl is PipetWizardAppLabware appLabware)
            {
                appLabware.ShowUploadProgress(stateMessage);
            }
            else if (this.currentPageControl is PipetWizardPrepLabware prepLabware)
            {
                prepLabware.ShowUploadProgress(stateMessage);
            }
        }
        #endregion //Fill pipet communication and door button label

        #region Settings buttons
        private async void OnButtonLoadClick(object sender, EventArgs e)
        {
            var page = this.currentPage;
            this.currentPage = enWizardPage.Settings;
            var (result, _) = await this.LoadSettingsFile();
            if (!result.IsOK())
            {
                this.currentPage = page;
            }
        }

        private async Task<(ResultTuple, string)> LoadSettingsFile()
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Title = "Select Pipet Settings";
                dlg.Filter = "XML Files (*.xml)|*.xml";
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    try
                    {
                        this.vm.ReadSettingsFromFileAndCheckCompatibility(dlg.FileName);
                        this.checkBoxAdvanced.Checked = this.vm.Settings.AdvancedMode;
                        await this.CreateCurrentPage();
                        return (ResultTuple.CreateOkTuple(), dlg.FileName);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error loading settings file: " + Environment.NewLine + Environment.NewLine + ex.Message,
                            "Error Loading File", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return (ResultTuple.CreateFailTuple(ex.Message), dlg.FileName);
                    }
                }
            }

            return (ResultTuple.CreateFailTuple("No file selected"), string.Empty);
        }

        private void OnButtonSaveClick(object sender, EventArgs e)
        {
            this.SaveSettingsToFile();
        }
        #endregion //Settings buttons

        #region innerclass methods

        /// <summary>
        /// Shows the pages that are actually used.
        /// </summary>
        private void ShowPages()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateShowPages(this.ShowPages));
                return;
            }

            this.shownPages.Clear();
            this.shownPages.Add(enWizardPage.Settings);
            this.shownPages.Add(enWizardPage.Compounds);
            this.shownPages.Add(enWizardPage.Wells);
            if (this.vm.Settings.AdvancedMode)
            {
                this.shownPages.Add(enWizardPage.Scripts);
            }
            if (this.vm.WizardPreparesDilutionSeries)
            {
                this.shownPages.Add(enWizardPage.LabwarePrepare);
                this.shownPages.Add(enWizardPage.CalibratePrepare);
                this.shownPages.Add(enWizardPage.RunPrepare);
            }
            if (this.vm.WizardPreparesMeaExperiment)
            {
                this.shownPages.Add(enWizardPage.LabwareApply);
                this.shownPages.Add(enWizardPage.CalibrateApply);
            }
            this.shownPages.Add(enWizardPage.Finish);

            this.SuspendLayout();
            foreach (var pair in this.pages)
            {
                pair.Value.NavigationButton.Controls.Clear();
            }

            for (var index = this.shownPages.Count - 1; index >= 0; index--)
            {
                if (index > 0)
                {
                    this.pages[this.shownPages[index]].NavigationButton.Controls.Add(this.pages[this.shownPages[index - 1]].NavigationButton);
                }

                var position = index;
                var buttonWidth = 100;
                var overhead = 15;
                var width = buttonWidth + (position * (buttonWidth - overhead));
                this.pages[this.shownPages[index]].NavigationButton.Size = new Size(width, 36);
                this.pages[this.shownPages[index]].NavigationButton.Padding = new Padding(width - buttonWidth, 0, 0, 0);
                this.pages[this.shownPages[index]].NavigationButton.Location = new Point(0, 0);

                this.pages[this.shownPages[index]].NavigationLabel.Location = new Point(width - buttonWidth + (buttonWidth - this.pages[this.shownPages[index]].NavigationLabel.Width) / 2 + 5, (36 - this.pages[this.shownPages[index]].NavigationLabel.Height) / 2);
                this.pages[this.shownPages[index]].NavigationButton.Controls.Add(this.pages[this.shownPages[index]].NavigationLabel);
            }

            this.ResumeLayout();
        }
        #endregion //innerclass methods

        /// <summary>
        /// Performed when Robot - button "Info" (i) is clicked. Opens the RobotInfoDlg
        /// </summary>
        private void OnButtonHardwareInfoClick(object sender, EventArgs e)
        {
            using (var robotInfoDlg = new RobotInfoDlg(this.vm.CurrentDoorState))
            {
                var robotInfo = this.vm.RobotStateCallback?.Invoke();
                if (robotInfo.HasValue)
                {
                    robotInfoDlg.EvtToggleLights += this.OnRobotInfoDlgToggleLights;
                    robotInfoDlg.EvtHomeRobot += this.OnRobotInfoDlgHomeRobot;
                    robotInfoDlg.EvtRestartServer += this.OnRobotInfoDlgRestartServer;
                    robotInfoDlg.EvtRefreshServerState += this.OnRobotInfoDlgRefreshServerState;
                    robotInfoDlg.Populate(robotInfo.Value.Item1, robotInfo.Value.Item3);
                    this.EvtRobotDoorStateChanged += robotInfoDlg.UpdateRobotDoorState;
                }

                robotInfoDlg.ShowDialog();

                this.EvtRobotDoorStateChanged -= robotInfoDlg.UpdateRobotDoorState;
                robotInfoDlg.EvtToggleLights -= this.OnRobotInfoDlgToggleLights;
                robotInfoDlg.EvtHomeRobot -= this.OnRobotInfoDlgHomeRobot;
                robotInfoDlg.EvtRestartServer -= this.OnRobotInfoDlgRestartServer;
                robotInfoDlg.EvtRefreshServerState -= this.OnRobotInfoDlgRefreshServerState;
            }
        }

        private void OnRobotInfoDlgToggleLights(object sender, EventArgs e)
        {
            this.vm.ToggleLights();
        }

        private void OnRobotInfoDlgHomeRobot(object sender, EventArgs e)
        {
            this.vm.HomeRobot();
        }

        private async void OnRobotInfoDlgRestartServer(object sender, EventArgs e)
        {
            if (MessageBox.Show("Restarting the Protocol Server will make it necessary to reupload all protocols on the robot. Continue anyway?",
                "Confirm Server Restart", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
            {
                return;
            }
            this.vm.RestartProtocolServer();
            this.currentPage = enWizardPage.Settings;
            await this.CreateCurrentPage();
            var robotInfo = this.vm.RobotStateCallback?.Invoke();
            if (!robotInfo.HasValue || robotInfo.Value.Item2 != enBranelorProtocolServerConnectionState.Connected)
            {
                return;
            }
            if (!(sender is RobotInfoDlg robotInfoDlg))
            {
                return;
            }
            robotInfoDlg.Populate(robotInfo.Value.Item1, robotInfo.Value.Item3);
            this.Enabled = false;
            robotInfoDlg.ShowRestartState(true);

            // Waits at most one minute for the protocol server to connect again, as the connect to
            // the robot does, so a server that does not come back leaves the wizard enabled.
            DateTime restartTime = DateTime.Now;
            do
            {
                await Task.Delay(500);
                robotInfo = this.vm.RobotStateCallback?.Invoke();
                robotInfoDlg.Populate(robotInfo.Value.Item1, robotInfo.Value.Item3);
            } while (robotInfo.HasValue && robotInfo.Value.Item2 != enBranelorProtocolServerConnectionState.Connected && DateTime.Now - restartTime < TimeSpan.FromMinutes(1));
            robotInfoDlg.ShowRestartState(false);
            this.Enabled = true;
            robotInfoDlg.Populate(robotInfo.Value.Item1, robotInfo.Value.Item3);
        }

        private async void OnRobotInfoDlgRefreshServerState(object sender, EventArgs e)
        {
            var robotInfo = this.vm.RobotStateCallback?.Invoke();
            if (!(sender is RobotInfoDlg robotInfoDlg))
            {
                return;
            }
            robotInfoDlg.Populate(robotInfo.Value.Item1, robotInfo.Value.Item3);
        }

        /// <summary>
        /// Event handler for mea plate state <see cref="PipetWizardViewModel.EvtMeaPlateState"/>.
        /// </summary>
        private void OnMeaPlateStateChanged(object sender, PipetWizardViewModel.MeaPlateStateEventArgs e)
        {
            if (this.pages.ContainsKey(enWizardPage.CalibrateApply))
            {
                ((PipetWizardCalibratePage)(this.pages[enWizardPage.CalibrateApply].Control)).SetMeaPlateInserted(e.IsInserted, e.Layout);
            }
        }

        private void OnLabwareCalibrationData(object sender, PipetWizardViewModel.LabwareCalibrationDataEventArgs e)
        {
            if (this.pages.ContainsKey(enWizardPage.CalibratePrepare))
            {
                ((PipetWizardCalibratePage)(this.pages[enWizardPage.CalibratePrepare].Control)).SetCalibrationData(e.CalibrationData);
            }
            if (this.pages.ContainsKey(enWizardPage.CalibrateApply))
            {
                ((PipetWizardCalibratePage)(this.pages[enWizardPage.CalibrateApply].Control)).SetCalibrationData(e.CalibrationData);
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (this.currentPageControl is PipetWizardCalibratePage calibratePage && m.Msg == 256 /* WM_KEYDOWN */)
            {
                return calibratePage.HandleKeyDown((Keys) m.WParam.ToInt32());
            }
            return false;
        }

        private void PipetWizardControl_FormClosed(object sender, FormClosedEventArgs e)
        {
            Application.RemoveMessageFilter(this);
        }

        private async void OnButtonHelpClick(object sender, EventArgs e)
        {
            await HelpViewer.ShowMeaXpressManual();
        }

        private void OnCalibratePageCalibrationResetOffsets(object sender, CalibrationDataView.CalibrationResetEventArgs e)
        {
            this.vm.ResetLabwareCalibration(e.Hash);
        }

        private void OnCalibratePageEjectInsertPlate(object sender, EventArgs e)
        {
            this.vm.EjectInsertPlate();
        }

        private void OnCalibratePageRequestCalibrationData(object sender, EventArgs e)
        {
            this.vm.RequestUpdateCalibrationData();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var ctrl in this.pages.Values)
                {
                    ctrl.NavigationLabel.Dispose();
                    ctrl.NavigationButton.Dispose();
                    ctrl.Control.Control.Dispose();
                }

                this.components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(PipetWizardControl));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.panelTopButtons = new Panel();
            this.checkBoxAdvanced = new CheckBox();
            this.panelBottomButtons = new Panel();
            this.buttonViewHelp = new Button();
            this.buttonHardwareInfo = new Button();
            this.buttonSave = new Button();
            this.buttonLoad = new Button();
            this.buttonCancel = new Button();
            this.buttonBack = new Button();
            this.buttonNext = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.labelCloseDoor = new Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.panelTopButtons.SuspendLayout();
            this.panelBottomButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.panelTopButtons, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panelBottomButtons, 0, 2);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel1.Size = new Size(1098, 589);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panelTopButtons
            // 
            this.panelTopButtons.Controls.Add(this.checkBoxAdvanced);
            this.panelTopButtons.Dock = DockStyle.Fill;
            this.panelTopButtons.Location = new Point(3, 3);
            this.panelTopButtons.Name = "panelTopButtons";
            this.panelTopButtons.Size = new Size(1092, 44);
            this.panelTopButtons.TabIndex = 0;
            // 
            // checkBoxAdvanced
            // 
            this.checkBoxAdvanced.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.checkBoxAdvanced.AutoSize = true;
            this.checkBoxAdvanced.Location = new Point(978, 14);
            this.checkBoxAdvanced.Name = "checkBoxAdvanced";
            this.checkBoxAdvanced.Size = new Size(105, 17);
            this.checkBoxAdvanced.TabIndex = 3;
            this.checkBoxAdvanced.Text = "Advanced Mode";
            this.toolTip1.SetToolTip(this.checkBoxAdvanced, "The Advanced Mode offers access to the generated Python pipet scripts and othe advanced features.");
            this.checkBoxAdvanced.UseVisualStyleBackColor = true;
            this.checkBoxAdvanced.CheckedChanged += this.OnCheckBoxAdvancedCheckedChanged;
            // 
            // panelBottomButtons
            // 
            this.panelBottomButtons.Controls.Add(this.labelCloseDoor);
            this.panelBottomButtons.Controls.Add(this.buttonViewHelp);
            this.panelBottomButtons.Controls.Add(this.buttonHardwareInfo);
            this.panelBottomButtons.Controls.Add(this.buttonSave);
            this.panelBottomButtons.Controls.Add(this.buttonLoad);
            this.panelBottomButtons.Controls.Add(this.buttonCancel);
            this.panelBottomButtons.Controls.Add(this.buttonBack);
            this.panelBottomButtons.Controls.Add(this.buttonNext);
            this.panelBottomButtons.Dock = DockStyle.Fill;
            this.panelBottomButtons.Location = new Point(3, 542);
            this.panelBottomButtons.Name = "panelBottomButtons";
            this.panelBottomButtons.Size = new Size(1092, 44);
            this.panelBottomButtons.TabIndex = 1;
            // 
            // buttonViewHelp
            // 
            this.buttonViewHelp.Image = Resources.question;
            this.buttonViewHelp.Location = new Point(47, 3);
            this.buttonViewHelp.Name = "buttonViewHelp";
            this.buttonViewHelp.Size = new Size(38, 38);
            this.buttonViewHelp.TabIndex = 6;
            this.toolTip1.SetToolTip(this.buttonViewHelp, "Open MEA Xpress Manual");
            this.buttonViewHelp.UseVisualStyleBackColor = true;
            this.buttonViewHelp.Click += this.OnButtonHelpClick;
            // 
            // buttonHardwareInfo
            // 
            this.buttonHardwareInfo.Image = Resources.info;
            this.buttonHardwareInfo.Location = new Point(3, 3);
            this.buttonHardwareInfo.Name = "buttonHardwareInfo";
            this.buttonHardwareInfo.Size = new Size(38, 38);
            this.buttonHardwareInfo.TabIndex = 5;
            this.toolTip1.SetToolTip(this.buttonHardwareInfo, "Show Robot Information");
            this.buttonHardwareInfo.UseVisualStyleBackColor = true;
            this.buttonHardwareInfo.Click += this.OnButtonHardwareInfoClick;
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonSave.Location = new Point(237, 6);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(100, 33);
            this.buttonSave.TabIndex = 4;
            this.buttonSave.Text = "Save";
            this.toolTip1.SetToolTip(this.buttonSave, "Save Settings to File");
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += this.OnButtonSaveClick;
            // 
            // buttonLoad
            // 
            this.buttonLoad.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonLoad.Location = new Point(347, 6);
            this.buttonLoad.Name = "buttonLoad";
            this.buttonLoad.Size = new Size(100, 33);
            this.buttonLoad.TabIndex = 3;
            this.buttonLoad.Text = "Load";
            this.toolTip1.SetToolTip(this.buttonLoad, "Load Settings from File");
            this.buttonLoad.UseVisualStyleBackColor = true;
            this.buttonLoad.Click += this.OnButtonLoadClick;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(974, 6);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(100, 33);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.toolTip1.SetToolTip(this.buttonCancel, "Cancel the pipet wizard");
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += this.OnButtonCancelClick;
            // 
            // buttonBack
            // 
            this.buttonBack.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonBack.Location = new Point(637, 6);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new Size(100, 33);
            this.buttonBack.TabIndex = 1;
            this.buttonBack.Text = "Back";
            this.toolTip1.SetToolTip(this.buttonBack, "Return to the last step");
            this.buttonBack.UseVisualStyleBackColor = true;
            this.buttonBack.Click += this.OnButtonBackClick;
            // 
            // buttonNext
            // 
            this.buttonNext.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonNext.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.buttonNext.Location = new Point(751, 3);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new Size(122, 38);
            this.buttonNext.TabIndex = 0;
            this.buttonNext.Text = "Next";
            this.toolTip1.SetToolTip(this.buttonNext, "Proceed to the next step");
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += this.OnButtonNextClick;
            // 
            // labelCloseDoor
            // 
            this.labelCloseDoor.ForeColor = Color.Red;
            this.labelCloseDoor.Location = new Point(453, 6);
            this.labelCloseDoor.Name = "labelCloseDoor";
            this.labelCloseDoor.Size = new Size(178, 32);
            this.labelCloseDoor.TabIndex = 7;
            this.labelCloseDoor.Text = "Please close the robot door before continuing.";
            this.labelCloseDoor.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // PipetWizardControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(1098, 589);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new Size(1114, 628);
            this.Name = "PipetWizardControl";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "MEA Xpress Wizard";
            this.FormClosed += this.PipetWizardControl_FormClosed;
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panelTopButtons.ResumeLayout(false);
            this.panelTopButtons.PerformLayout();
            this.panelBottomButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
