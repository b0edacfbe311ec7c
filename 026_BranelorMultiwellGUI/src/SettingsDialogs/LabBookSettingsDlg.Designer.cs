namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class LabBookSettingsDlg
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControlLabBook = new System.Windows.Forms.TabControl();
            this.tabPageStudy = new System.Windows.Forms.TabPage();
            this.tableLayoutPanelStudyGroupBoxes = new System.Windows.Forms.TableLayoutPanel();
            this.groupBoxPlateId = new System.Windows.Forms.GroupBox();
            this.textBoxHeadStageId = new System.Windows.Forms.TextBox();
            this.labelHeadStageId = new System.Windows.Forms.Label();
            this.checkBoxIsRequired = new System.Windows.Forms.CheckBox();
            this.checkBoxDisableScanner = new System.Windows.Forms.CheckBox();
            this.labelIsRequired = new System.Windows.Forms.Label();
            this.labelDisableScanner = new System.Windows.Forms.Label();
            this.labelPlateID = new System.Windows.Forms.Label();
            this.textBoxPlateID = new System.Windows.Forms.TextBox();
            this.buttonScan = new System.Windows.Forms.Button();
            this.buttonValidate = new System.Windows.Forms.Button();
            this.groupBoxExperiment = new System.Windows.Forms.GroupBox();
            this.labelDilutionMedium = new System.Windows.Forms.Label();
            this.labelCellCultureAge = new System.Windows.Forms.Label();
            this.labelCellLineName = new System.Windows.Forms.Label();
            this.labelCellLineID = new System.Windows.Forms.Label();
            this.textBoxDilutionMedium = new System.Windows.Forms.TextBox();
            this.textBoxCellCultureAge = new System.Windows.Forms.TextBox();
            this.textBoxCellLineName = new System.Windows.Forms.TextBox();
            this.textBoxCellLineID = new System.Windows.Forms.TextBox();
            this.textBoxExperimentID = new System.Windows.Forms.TextBox();
            this.labelExperimentID = new System.Windows.Forms.Label();
            this.groupBoxStudy = new System.Windows.Forms.GroupBox();
            this.labelStudyName = new System.Windows.Forms.Label();
            this.textBoxStudyName = new System.Windows.Forms.TextBox();
            this.textBoxStudyID = new System.Windows.Forms.TextBox();
            this.labelStudyID = new System.Windows.Forms.Label();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.labelOperator = new System.Windows.Forms.Label();
            this.textBoxOperator = new System.Windows.Forms.TextBox();
            this.labelScientist = new System.Windows.Forms.Label();
            this.labelLab = new System.Windows.Forms.Label();
            this.labelDirector = new System.Windows.Forms.Label();
            this.textBoxScientist = new System.Windows.Forms.TextBox();
            this.textBoxLab = new System.Windows.Forms.TextBox();
            this.textBoxDirector = new System.Windows.Forms.TextBox();
            this.textBoxInstitution = new System.Windows.Forms.TextBox();
            this.labelInstitution = new System.Windows.Forms.Label();
            this.tabPageNotes = new System.Windows.Forms.TabPage();
            this.richTextBoxNotes = new System.Windows.Forms.RichTextBox();
            this.labelNotes = new System.Windows.Forms.Label();
            this.pictureBoxPlateAlert = new System.Windows.Forms.PictureBox();
            this.pictureBoxHeadstageAlert = new System.Windows.Forms.PictureBox();
            this.pictureBoxPlateCheckmark = new System.Windows.Forms.PictureBox();
            this.pictureBoxHeadstageCheckmark = new System.Windows.Forms.PictureBox();
            this.tabControlLabBook.SuspendLayout();
            this.tabPageStudy.SuspendLayout();
            this.tableLayoutPanelStudyGroupBoxes.SuspendLayout();
            this.groupBoxPlateId.SuspendLayout();
            this.groupBoxExperiment.SuspendLayout();
            this.groupBoxStudy.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tabPageNotes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlateAlert)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeadstageAlert)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlateCheckmark)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeadstageCheckmark)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControlLabBook
            // 
            this.tabControlLabBook.Controls.Add(this.tabPageStudy);
            this.tabControlLabBook.Controls.Add(this.tabPageGeneral);
            this.tabControlLabBook.Controls.Add(this.tabPageNotes);
            this.tabControlLabBook.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControlLabBook.Location = new System.Drawing.Point(0, 0);
            this.tabControlLabBook.Margin = new System.Windows.Forms.Padding(4);
            this.tabControlLabBook.Name = "tabControlLabBook";
            this.tabControlLabBook.SelectedIndex = 0;
            this.tabControlLabBook.Size = new System.Drawing.Size(444, 511);
            this.tabControlLabBook.TabIndex = 2;
            // 
            // tabPageStudy
            // 
            this.tabPageStudy.BackColor = System.Drawing.Color.Transparent;
            this.tabPageStudy.Controls.Add(this.tableLayoutPanelStudyGroupBoxes);
            this.tabPageStudy.Location = new System.Drawing.Point(4, 25);
            this.tabPageStudy.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageStudy.Name = "tabPageStudy";
            this.tabPageStudy.Padding = new System.Windows.Forms.Padding(4);
            this.tabPageStudy.Size = new System.Drawing.Size(436, 482);
            this.tabPageStudy.TabIndex = 1;
            this.tabPageStudy.Text = "Study";
            // 
            // tableLayoutPanelStudyGroupBoxes
            // 
            this.tableLayoutPanelStudyGroupBoxes.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanelStudyGroupBoxes.ColumnCount = 1;
            this.tableLayoutPanelStudyGroupBoxes.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelStudyGroupBoxes.Controls.Add(this.groupBoxPlateId, 0, 1);
            this.tableLayoutPanelStudyGroupBoxes.Controls.Add(this.groupBoxExperiment, 0, 2);
            this.tableLayoutPanelStudyGroupBoxes.Controls.Add(this.groupBoxStudy, 0, 0);
            this.tableLayoutPanelStudyGroupBoxes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelStudyGroupBoxes.Location = new System.Drawing.Point(4, 4);
            this.tableLayoutPanelStudyGroupBoxes.Margin = new System.Windows.Forms.Padding(4);
            this.tableLayoutPanelStudyGroupBoxes.Name = "tableLayoutPanelStudyGroupBoxes";
            this.tableLayoutPanelStudyGroupBoxes.RowCount = 3;
            this.tableLayoutPanelStudyGroupBoxes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 21.2646F));
            this.tableLayoutPanelStudyGroupBoxes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 34.07972F));
            this.tableLayoutPanelStudyGroupBoxes.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 44.65567F));
            this.tableLayoutPanelStudyGroupBoxes.Size = new System.Drawing.Size(428, 474);
            this.tableLayoutPanelStudyGroupBoxes.TabIndex = 3;
            // 
            // groupBoxPlateId
            // 
            this.groupBoxPlateId.Controls.Add(this.pictureBoxPlateAlert);
            this.groupBoxPlateId.Controls.Add(this.pictureBoxHeadstageAlert);
            this.groupBoxPlateId.Controls.Add(this.pictureBoxPlateCheckmark);
            this.groupBoxPlateId.Controls.Add(this.pictureBoxHeadstageCheckmark);
            this.groupBoxPlateId.Controls.Add(this.textBoxHeadStageId);
            this.groupBoxPlateId.Controls.Add(this.labelHeadStageId);
            this.groupBoxPlateId.Controls.Add(this.checkBoxIsRequired);
            this.groupBoxPlateId.Controls.Add(this.checkBoxDisableScanner);
            this.groupBoxPlateId.Controls.Add(this.labelIsRequired);
            this.groupBoxPlateId.Controls.Add(this.labelDisableScanner);
            this.groupBoxPlateId.Controls.Add(this.labelPlateID);
            this.groupBoxPlateId.Controls.Add(this.textBoxPlateID);
            this.groupBoxPlateId.Controls.Add(this.buttonScan);
            this.groupBoxPlateId.Controls.Add(this.buttonValidate);
            this.groupBoxPlateId.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxPlateId.Location = new System.Drawing.Point(4, 104);
            this.groupBoxPlateId.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxPlateId.Name = "groupBoxPlateId";
            this.groupBoxPlateId.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxPlateId.Size = new System.Drawing.Size(420, 153);
            this.groupBoxPlateId.TabIndex = 3;
            this.groupBoxPlateId.TabStop = false;
            this.groupBoxPlateId.Text = "Plate ID";
            // 
            // textBoxHeadStageId
            // 
            this.textBoxHeadStageId.Location = new System.Drawing.Point(145, 18);
            this.textBoxHeadStageId.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxHeadStageId.Name = "textBoxHeadStageId";
            this.textBoxHeadStageId.ReadOnly = true;
            this.textBoxHeadStageId.Size = new System.Drawing.Size(173, 22);
            this.textBoxHeadStageId.TabIndex = 5;
            // 
            // labelHeadStageId
            // 
            this.labelHeadStageId.AutoSize = true;
            this.labelHeadStageId.Location = new System.Drawing.Point(36, 22);
            this.labelHeadStageId.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelHeadStageId.Name = "labelHeadStageId";
            this.labelHeadStageId.Size = new System.Drawing.Size(94, 16);
            this.labelHeadStageId.TabIndex = 16;
            this.labelHeadStageId.Text = "Headstage ID:";
            this.labelHeadStageId.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // checkBoxIsRequired
            // 
            this.checkBoxIsRequired.AutoSize = true;
            this.checkBoxIsRequired.Location = new System.Drawing.Point(145, 82);
            this.checkBoxIsRequired.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxIsRequired.Name = "checkBoxIsRequired";
            this.checkBoxIsRequired.Size = new System.Drawing.Size(18, 17);
            this.checkBoxIsRequired.TabIndex = 7;
            this.checkBoxIsRequired.UseVisualStyleBackColor = true;
            // 
            // checkBoxDisableScanner
            // 
            this.checkBoxDisableScanner.AutoSize = true;
            this.checkBoxDisableScanner.Location = new System.Drawing.Point(130, 142);
            this.checkBoxDisableScanner.Margin = new System.Windows.Forms.Padding(4);
            this.checkBoxDisableScanner.Name = "checkBoxDisableScanner";
            this.checkBoxDisableScanner.Size = new System.Drawing.Size(18, 17);
            this.checkBoxDisableScanner.TabIndex = 9;
            this.checkBoxDisableScanner.UseVisualStyleBackColor = true;
            this.checkBoxDisableScanner.CheckedChanged += new System.EventHandler(this.OnCheckBoxUseScannerCheckedChanged);
            // 
            // labelIsRequired
            // 
            this.labelIsRequired.AutoSize = true;
            this.labelIsRequired.Location = new System.Drawing.Point(10, 81);
            this.labelIsRequired.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelIsRequired.Name = "labelIsRequired";
            this.labelIsRequired.Size = new System.Drawing.Size(120, 16);
            this.labelIsRequired.TabIndex = 8;
            this.labelIsRequired.Text = "PlateID is required:";
            this.labelIsRequired.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelDisableScanner
            // 
            this.labelDisableScanner.AutoSize = true;
            this.labelDisableScanner.Location = new System.Drawing.Point(10, 142);
            this.labelDisableScanner.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDisableScanner.Name = "labelDisableScanner";
            this.labelDisableScanner.Size = new System.Drawing.Size(125, 16);
            this.labelDisableScanner.TabIndex = 8;
            this.labelDisableScanner.Text = "Disable Scanner:";
            this.labelDisableScanner.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // labelPlateID
            // 
            this.labelPlateID.AutoSize = true;
            this.labelPlateID.Location = new System.Drawing.Point(73, 54);
            this.labelPlateID.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelPlateID.Name = "labelPlateID";
            this.labelPlateID.Size = new System.Drawing.Size(57, 16);
            this.labelPlateID.TabIndex = 7;
            this.labelPlateID.Text = "Plate ID:";
            this.labelPlateID.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxPlateID
            // 
            this.textBoxPlateID.Location = new System.Drawing.Point(145, 50);
            this.textBoxPlateID.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxPlateID.Name = "textBoxPlateID";
            this.textBoxPlateID.Size = new System.Drawing.Size(173, 22);
            this.textBoxPlateID.TabIndex = 6;
            // 
            // buttonScan
            // 
            this.buttonScan.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonScan.Location = new System.Drawing.Point(145, 106);
            this.buttonScan.Name = "buttonScan";
            this.buttonScan.Size = new System.Drawing.Size(173, 26);
            this.buttonScan.TabIndex = 4;
            this.buttonScan.Text = "Scan Headstage/Plate";
            this.buttonScan.UseVisualStyleBackColor = true;
            this.buttonScan.Click += new System.EventHandler(this.buttonScan_Click);
            // 
            // buttonValidate
            // 
            this.buttonValidate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonValidate.Location = new System.Drawing.Point(145, 106);
            this.buttonValidate.Name = "buttonValidate";
            this.buttonValidate.Size = new System.Drawing.Size(200, 26);
            this.buttonValidate.TabIndex = 19;
            this.buttonValidate.Text = "Validate Plate ID";
            this.buttonValidate.UseVisualStyleBackColor = true;
            this.buttonValidate.Click += new System.EventHandler(this.buttonValidate_Click);
            // 
            // groupBoxExperiment
            // 
            this.groupBoxExperiment.Controls.Add(this.labelDilutionMedium);
            this.groupBoxExperiment.Controls.Add(this.labelCellCultureAge);
            this.groupBoxExperiment.Controls.Add(this.labelCellLineName);
            this.groupBoxExperiment.Controls.Add(this.labelCellLineID);
            this.groupBoxExperiment.Controls.Add(this.textBoxDilutionMedium);
            this.groupBoxExperiment.Controls.Add(this.textBoxCellCultureAge);
            this.groupBoxExperiment.Controls.Add(this.textBoxCellLineName);
            this.groupBoxExperiment.Controls.Add(this.textBoxCellLineID);
            this.groupBoxExperiment.Controls.Add(this.textBoxExperimentID);
            this.groupBoxExperiment.Controls.Add(this.labelExperimentID);
            this.groupBoxExperiment.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxExperiment.Location = new System.Drawing.Point(4, 265);
            this.groupBoxExperiment.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxExperiment.Name = "groupBoxExperiment";
            this.groupBoxExperiment.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxExperiment.Size = new System.Drawing.Size(420, 205);
            this.groupBoxExperiment.TabIndex = 8;
            this.groupBoxExperiment.TabStop = false;
            this.groupBoxExperiment.Text = "Experiment";
            // 
            // labelDilutionMedium
            // 
            this.labelDilutionMedium.AutoSize = true;
            this.labelDilutionMedium.Location = new System.Drawing.Point(22, 163);
            this.labelDilutionMedium.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDilutionMedium.Name = "labelDilutionMedium";
            this.labelDilutionMedium.Size = new System.Drawing.Size(105, 16);
            this.labelDilutionMedium.TabIndex = 14;
            this.labelDilutionMedium.Text = "Dilution Medium:";
            // 
            // labelCellCultureAge
            // 
            this.labelCellCultureAge.AutoSize = true;
            this.labelCellCultureAge.Location = new System.Drawing.Point(21, 131);
            this.labelCellCultureAge.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelCellCultureAge.Name = "labelCellCultureAge";
            this.labelCellCultureAge.Size = new System.Drawing.Size(105, 16);
            this.labelCellCultureAge.TabIndex = 13;
            this.labelCellCultureAge.Text = "Cell Culture Age:";
            // 
            // labelCellLineName
            // 
            this.labelCellLineName.AutoSize = true;
            this.labelCellLineName.Location = new System.Drawing.Point(27, 99);
            this.labelCellLineName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelCellLineName.Name = "labelCellLineName";
            this.labelCellLineName.Size = new System.Drawing.Size(101, 16);
            this.labelCellLineName.TabIndex = 12;
            this.labelCellLineName.Text = "Cell Line Name:";
            // 
            // labelCellLineID
            // 
            this.labelCellLineID.AutoSize = true;
            this.labelCellLineID.Location = new System.Drawing.Point(51, 67);
            this.labelCellLineID.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelCellLineID.Name = "labelCellLineID";
            this.labelCellLineID.Size = new System.Drawing.Size(77, 16);
            this.labelCellLineID.TabIndex = 11;
            this.labelCellLineID.Text = "Cell Line ID:";
            // 
            // textBoxDilutionMedium
            // 
            this.textBoxDilutionMedium.Location = new System.Drawing.Point(145, 160);
            this.textBoxDilutionMedium.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxDilutionMedium.Name = "textBoxDilutionMedium";
            this.textBoxDilutionMedium.Size = new System.Drawing.Size(173, 22);
            this.textBoxDilutionMedium.TabIndex = 13;
            // 
            // textBoxCellCultureAge
            // 
            this.textBoxCellCultureAge.Location = new System.Drawing.Point(145, 128);
            this.textBoxCellCultureAge.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxCellCultureAge.Name = "textBoxCellCultureAge";
            this.textBoxCellCultureAge.Size = new System.Drawing.Size(173, 22);
            this.textBoxCellCultureAge.TabIndex = 12;
            // 
            // textBoxCellLineName
            // 
            this.textBoxCellLineName.Location = new System.Drawing.Point(145, 96);
            this.textBoxCellLineName.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxCellLineName.Name = "textBoxCellLineName";
            this.textBoxCellLineName.Size = new System.Drawing.Size(173, 22);
            this.textBoxCellLineName.TabIndex = 11;
            // 
            // textBoxCellLineID
            // 
            this.textBoxCellLineID.Location = new System.Drawing.Point(145, 64);
            this.textBoxCellLineID.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxCellLineID.Name = "textBoxCellLineID";
            this.textBoxCellLineID.Size = new System.Drawing.Size(173, 22);
            this.textBoxCellLineID.TabIndex = 10;
            // 
            // textBoxExperimentID
            // 
            this.textBoxExperimentID.Location = new System.Drawing.Point(145, 32);
            this.textBoxExperimentID.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxExperimentID.Name = "textBoxExperimentID";
            this.textBoxExperimentID.Size = new System.Drawing.Size(173, 22);
            this.textBoxExperimentID.TabIndex = 9;
            // 
            // labelExperimentID
            // 
            this.labelExperimentID.AutoSize = true;
            this.labelExperimentID.Location = new System.Drawing.Point(35, 35);
            this.labelExperimentID.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelExperimentID.Name = "labelExperimentID";
            this.labelExperimentID.Size = new System.Drawing.Size(93, 16);
            this.labelExperimentID.TabIndex = 4;
            this.labelExperimentID.Text = "Experiment ID:";
            // 
            // groupBoxStudy
            // 
            this.groupBoxStudy.Controls.Add(this.labelStudyName);
            this.groupBoxStudy.Controls.Add(this.textBoxStudyName);
            this.groupBoxStudy.Controls.Add(this.textBoxStudyID);
            this.groupBoxStudy.Controls.Add(this.labelStudyID);
            this.groupBoxStudy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxStudy.Location = new System.Drawing.Point(4, 4);
            this.groupBoxStudy.Margin = new System.Windows.Forms.Padding(4);
            this.groupBoxStudy.Name = "groupBoxStudy";
            this.groupBoxStudy.Padding = new System.Windows.Forms.Padding(4);
            this.groupBoxStudy.Size = new System.Drawing.Size(420, 92);
            this.groupBoxStudy.TabIndex = 0;
            this.groupBoxStudy.TabStop = false;
            this.groupBoxStudy.Text = "Study";
            // 
            // labelStudyName
            // 
            this.labelStudyName.AutoSize = true;
            this.labelStudyName.Location = new System.Drawing.Point(49, 59);
            this.labelStudyName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelStudyName.Name = "labelStudyName";
            this.labelStudyName.Size = new System.Drawing.Size(84, 16);
            this.labelStudyName.TabIndex = 3;
            this.labelStudyName.Text = "Study Name:";
            // 
            // textBoxStudyName
            // 
            this.textBoxStudyName.Location = new System.Drawing.Point(145, 55);
            this.textBoxStudyName.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxStudyName.Name = "textBoxStudyName";
            this.textBoxStudyName.Size = new System.Drawing.Size(173, 22);
            this.textBoxStudyName.TabIndex = 2;
            // 
            // textBoxStudyID
            // 
            this.textBoxStudyID.Location = new System.Drawing.Point(145, 23);
            this.textBoxStudyID.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxStudyID.Name = "textBoxStudyID";
            this.textBoxStudyID.Size = new System.Drawing.Size(173, 22);
            this.textBoxStudyID.TabIndex = 1;
            // 
            // labelStudyID
            // 
            this.labelStudyID.AutoSize = true;
            this.labelStudyID.Location = new System.Drawing.Point(69, 27);
            this.labelStudyID.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelStudyID.Name = "labelStudyID";
            this.labelStudyID.Size = new System.Drawing.Size(60, 16);
            this.labelStudyID.TabIndex = 0;
            this.labelStudyID.Text = "Study ID:";
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.labelOperator);
            this.tabPageGeneral.Controls.Add(this.textBoxOperator);
            this.tabPageGeneral.Controls.Add(this.labelScientist);
            this.tabPageGeneral.Controls.Add(this.labelLab);
            this.tabPageGeneral.Controls.Add(this.labelDirector);
            this.tabPageGeneral.Controls.Add(this.textBoxScientist);
            this.tabPageGeneral.Controls.Add(this.textBoxLab);
            this.tabPageGeneral.Controls.Add(this.textBoxDirector);
            this.tabPageGeneral.Controls.Add(this.textBoxInstitution);
            this.tabPageGeneral.Controls.Add(this.labelInstitution);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 25);
            this.tabPageGeneral.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Size = new System.Drawing.Size(436, 482);
            this.tabPageGeneral.TabIndex = 2;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // labelOperator
            // 
            this.labelOperator.AutoSize = true;
            this.labelOperator.Location = new System.Drawing.Point(45, 166);
            this.labelOperator.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelOperator.Name = "labelOperator";
            this.labelOperator.Size = new System.Drawing.Size(63, 16);
            this.labelOperator.TabIndex = 10;
            this.labelOperator.Text = "Operator:";
            // 
            // textBoxOperator
            // 
            this.textBoxOperator.Location = new System.Drawing.Point(127, 162);
            this.textBoxOperator.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxOperator.Name = "textBoxOperator";
            this.textBoxOperator.Size = new System.Drawing.Size(173, 22);
            this.textBoxOperator.TabIndex = 8;
            // 
            // labelScientist
            // 
            this.labelScientist.AutoSize = true;
            this.labelScientist.Location = new System.Drawing.Point(47, 134);
            this.labelScientist.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelScientist.Name = "labelScientist";
            this.labelScientist.Size = new System.Drawing.Size(60, 16);
            this.labelScientist.TabIndex = 7;
            this.labelScientist.Text = "Scientist:";
            // 
            // labelLab
            // 
            this.labelLab.AutoSize = true;
            this.labelLab.Location = new System.Drawing.Point(76, 102);
            this.labelLab.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelLab.Name = "labelLab";
            this.labelLab.Size = new System.Drawing.Size(33, 16);
            this.labelLab.TabIndex = 6;
            this.labelLab.Text = "Lab:";
            // 
            // labelDirector
            // 
            this.labelDirector.AutoSize = true;
            this.labelDirector.Location = new System.Drawing.Point(51, 70);
            this.labelDirector.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDirector.Name = "labelDirector";
            this.labelDirector.Size = new System.Drawing.Size(57, 16);
            this.labelDirector.TabIndex = 5;
            this.labelDirector.Text = "Director:";
            // 
            // textBoxScientist
            // 
            this.textBoxScientist.Location = new System.Drawing.Point(127, 130);
            this.textBoxScientist.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxScientist.Name = "textBoxScientist";
            this.textBoxScientist.Size = new System.Drawing.Size(173, 22);
            this.textBoxScientist.TabIndex = 4;
            // 
            // textBoxLab
            // 
            this.textBoxLab.Location = new System.Drawing.Point(127, 98);
            this.textBoxLab.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxLab.Name = "textBoxLab";
            this.textBoxLab.Size = new System.Drawing.Size(173, 22);
            this.textBoxLab.TabIndex = 3;
            // 
            // textBoxDirector
            // 
            this.textBoxDirector.Location = new System.Drawing.Point(127, 66);
            this.textBoxDirector.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxDirector.Name = "textBoxDirector";
            this.textBoxDirector.Size = new System.Drawing.Size(173, 22);
            this.textBoxDirector.TabIndex = 2;
            // 
            // textBoxInstitution
            // 
            this.textBoxInstitution.Location = new System.Drawing.Point(127, 34);
            this.textBoxInstitution.Margin = new System.Windows.Forms.Padding(4);
            this.textBoxInstitution.Name = "textBoxInstitution";
            this.textBoxInstitution.Size = new System.Drawing.Size(173, 22);
            this.textBoxInstitution.TabIndex = 1;
            // 
            // labelInstitution
            // 
            this.labelInstitution.AutoSize = true;
            this.labelInstitution.Location = new System.Drawing.Point(40, 38);
            this.labelInstitution.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelInstitution.Name = "labelInstitution";
            this.labelInstitution.Size = new System.Drawing.Size(64, 16);
            this.labelInstitution.TabIndex = 0;
            this.labelInstitution.Text = "Institution:";
            // 
            // tabPageNotes
            // 
            this.tabPageNotes.Controls.Add(this.richTextBoxNotes);
            this.tabPageNotes.Controls.Add(this.labelNotes);
            this.tabPageNotes.Location = new System.Drawing.Point(4, 25);
            this.tabPageNotes.Margin = new System.Windows.Forms.Padding(4);
            this.tabPageNotes.Name = "tabPageNotes";
            this.tabPageNotes.Size = new System.Drawing.Size(436, 482);
            this.tabPageNotes.TabIndex = 3;
            this.tabPageNotes.Text = "Notes";
            this.tabPageNotes.UseVisualStyleBackColor = true;
            // 
            // richTextBoxNotes
            // 
            this.richTextBoxNotes.Location = new System.Drawing.Point(27, 46);
            this.richTextBoxNotes.Margin = new System.Windows.Forms.Padding(4);
            this.richTextBoxNotes.Name = "richTextBoxNotes";
            this.richTextBoxNotes.Size = new System.Drawing.Size(345, 338);
            this.richTextBoxNotes.TabIndex = 1;
            this.richTextBoxNotes.Text = "";
            // 
            // labelNotes
            // 
            this.labelNotes.AutoSize = true;
            this.labelNotes.Location = new System.Drawing.Point(23, 26);
            this.labelNotes.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelNotes.Name = "labelNotes";
            this.labelNotes.Size = new System.Drawing.Size(46, 16);
            this.labelNotes.TabIndex = 0;
            this.labelNotes.Text = "Notes:";
            // 
            // pictureBoxPlateAlert
            // 
            this.pictureBoxPlateAlert.Image = Branelor.Multiwell.GUI.Properties.Resources.Alert_red_48;
            this.pictureBoxPlateAlert.Location = new System.Drawing.Point(328, 50);
            this.pictureBoxPlateAlert.Name = "pictureBoxPlateAlert";
            this.pictureBoxPlateAlert.Size = new System.Drawing.Size(60, 22);
            this.pictureBoxPlateAlert.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxPlateAlert.TabIndex = 35;
            this.pictureBoxPlateAlert.TabStop = false;
            this.pictureBoxPlateAlert.Visible = false;
            // 
            // pictureBoxHeadstageAlert
            // 
            this.pictureBoxHeadstageAlert.Image = Branelor.Multiwell.GUI.Properties.Resources.Alert_red_48;
            this.pictureBoxHeadstageAlert.Location = new System.Drawing.Point(328, 18);
            this.pictureBoxHeadstageAlert.Name = "pictureBoxHeadstageAlert";
            this.pictureBoxHeadstageAlert.Size = new System.Drawing.Size(60, 22);
            this.pictureBoxHeadstageAlert.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxHeadstageAlert.TabIndex = 34;
            this.pictureBoxHeadstageAlert.TabStop = false;
            this.pictureBoxHeadstageAlert.Visible = false;
            // 
            // pictureBoxPlateCheckmark
            // 
            this.pictureBoxPlateCheckmark.Image = Branelor.Multiwell.GUI.Properties.Resources.Checkmark_clear;
            this.pictureBoxPlateCheckmark.Location = new System.Drawing.Point(328, 50);
            this.pictureBoxPlateCheckmark.Name = "pictureBoxPlateCheckmark";
            this.pictureBoxPlateCheckmark.Size = new System.Drawing.Size(60, 22);
            this.pictureBoxPlateCheckmark.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxPlateCheckmark.TabIndex = 33;
            this.pictureBoxPlateCheckmark.TabStop = false;
            this.pictureBoxPlateCheckmark.Visible = false;
            // 
            // pictureBoxHeadstageCheckmark
            // 
            this.pictureBoxHeadstageCheckmark.Image = Branelor.Multiwell.GUI.Properties.Resources.Checkmark_clear;
            this.pictureBoxHeadstageCheckmark.Location = new System.Drawing.Point(328, 18);
            this.pictureBoxHeadstageCheckmark.Name = "pictureBoxHeadstageCheckmark";
            this.pictureBoxHeadstageCheckmark.Size = new System.Drawing.Size(60, 22);
            this.pictureBoxHeadstageCheckmark.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxHeadstageCheckmark.TabIndex = 32;
            this.pictureBoxHeadstageCheckmark.TabStop = false;
            this.pictureBoxHeadstageCheckmark.Visible = false;
            // 
            // LabBookSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControlLabBook);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "LabBookSettingsDlg";
            this.Size = new System.Drawing.Size(444, 511);
            this.Load += new System.EventHandler(this.LabBookSettingsDlg_Load);
            this.tabControlLabBook.ResumeLayout(false);
            this.tabPageStudy.ResumeLayout(false);
            this.tableLayoutPanelStudyGroupBoxes.ResumeLayout(false);
            this.groupBoxPlateId.ResumeLayout(false);
            this.groupBoxPlateId.PerformLayout();
            this.groupBoxExperiment.ResumeLayout(false);
            this.groupBoxExperiment.PerformLayout();
            this.groupBoxStudy.ResumeLayout(false);
            this.groupBoxStudy.PerformLayout();
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.tabPageNotes.ResumeLayout(false);
            this.tabPageNotes.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlateAlert)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeadstageAlert)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxPlateCheckmark)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxHeadstageCheckmark)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControlLabBook;
        private System.Windows.Forms.TabPage tabPageGeneral;
        private System.Windows.Forms.Label labelOperator;
        private System.Windows.Forms.TextBox textBoxOperator;
        private System.Windows.Forms.Label labelScientist;
        private System.Windows.Forms.Label labelLab;
        private System.Windows.Forms.Label labelDirector;
        private System.Windows.Forms.TextBox textBoxScientist;
        private System.Windows.Forms.TextBox textBoxLab;
        private System.Windows.Forms.TextBox textBoxDirector;
        private System.Windows.Forms.TextBox textBoxInstitution;
        private System.Windows.Forms.Label labelInstitution;
        private System.Windows.Forms.TabPage tabPageNotes;
        private System.Windows.Forms.RichTextBox richTextBoxNotes;
        private System.Windows.Forms.Label labelNotes;
        private System.Windows.Forms.Button buttonScan;
        private System.Windows.Forms.Button buttonValidate;
        private System.Windows.Forms.TabPage tabPageStudy;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelStudyGroupBoxes;
        private System.Windows.Forms.GroupBox groupBoxPlateId;
        private System.Windows.Forms.TextBox textBoxHeadStageId;
        private System.Windows.Forms.Label labelHeadStageId;
        private System.Windows.Forms.CheckBox checkBoxIsRequired;
        private System.Windows.Forms.CheckBox checkBoxDisableScanner;
        private System.Windows.Forms.Label labelIsRequired;
        private System.Windows.Forms.Label labelDisableScanner;
        private System.Windows.Forms.Label labelPlateID;
        private System.Windows.Forms.TextBox textBoxPlateID;
        private System.Windows.Forms.GroupBox groupBoxExperiment;
        private System.Windows.Forms.Label labelDilutionMedium;
        private System.Windows.Forms.Label labelCellCultureAge;
        private System.Windows.Forms.Label labelCellLineName;
        private System.Windows.Forms.Label labelCellLineID;
        private System.Windows.Forms.TextBox textBoxDilutionMedium;
        private System.Windows.Forms.TextBox textBoxCellCultureAge;
        private System.Windows.Forms.TextBox textBoxCellLineName;
        private System.Windows.Forms.TextBox textBoxCellLineID;
        private System.Windows.Forms.TextBox textBoxExperimentID;
        private System.Windows.Forms.Label labelExperimentID;
        private System.Windows.Forms.GroupBox groupBoxStudy;
        private System.Windows.Forms.Label labelStudyName;
        private System.Windows.Forms.TextBox textBoxStudyName;
        private System.Windows.Forms.TextBox textBoxStudyID;
        private System.Windows.Forms.Label labelStudyID;
        private System.Windows.Forms.PictureBox pictureBoxPlateCheckmark;
        private System.Windows.Forms.PictureBox pictureBoxHeadstageCheckmark;
        private System.Windows.Forms.PictureBox pictureBoxPlateAlert;
        private System.Windows.Forms.PictureBox pictureBoxHeadstageAlert;
    }
}
