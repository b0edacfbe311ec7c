namespace Branelor.Multiwell.Simulator
{
  partial class HardwareSimulationDlg
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HardwareSimulationDlg));
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.groupBox3 = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
      this.listViewRobots = new System.Windows.Forms.ListView();
      this.imageList32x32 = new System.Windows.Forms.ImageList(this.components);
      this.groupBox6 = new System.Windows.Forms.GroupBox();
      this.comboBoxRightPipette = new System.Windows.Forms.ComboBox();
      this.label3 = new System.Windows.Forms.Label();
      this.comboBoxLeftPipette = new System.Windows.Forms.ComboBox();
      this.label2 = new System.Windows.Forms.Label();
      this.buttonRemoveRobot = new System.Windows.Forms.Button();
      this.buttonAddNewRobot = new System.Windows.Forms.Button();
      this.groupBox2 = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
      this.groupBox5 = new System.Windows.Forms.GroupBox();
      this.comboBoxLed3 = new System.Windows.Forms.ComboBox();
      this.labelLed3 = new System.Windows.Forms.Label();
      this.comboBoxLed2 = new System.Windows.Forms.ComboBox();
      this.labelLed2 = new System.Windows.Forms.Label();
      this.comboBoxLed1 = new System.Windows.Forms.ComboBox();
      this.labelLed1 = new System.Windows.Forms.Label();
      this.radioButtonLed96 = new System.Windows.Forms.RadioButton();
      this.radioButtonLed24 = new System.Windows.Forms.RadioButton();
      this.buttonRemoveLed = new System.Windows.Forms.Button();
      this.buttonAddNewLed = new System.Windows.Forms.Button();
      this.listViewLed = new System.Windows.Forms.ListView();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.groupBox4 = new System.Windows.Forms.GroupBox();
      this.buttonRemoveHeadstage = new System.Windows.Forms.Button();
      this.buttonAddNewHeadstage = new System.Windows.Forms.Button();
      this.comboBoxPlateType = new System.Windows.Forms.ComboBox();
      this.label1 = new System.Windows.Forms.Label();
      this.radioButtonIncub8 = new System.Windows.Forms.RadioButton();
      this.radioButtonMea = new System.Windows.Forms.RadioButton();
      this.checkBoxPlate = new System.Windows.Forms.CheckBox();
      this.listViewHeadstages = new System.Windows.Forms.ListView();
      this.label4 = new System.Windows.Forms.Label();
      this.textBoxOpentronsApi = new System.Windows.Forms.TextBox();
      this.tableLayoutPanel1.SuspendLayout();
      this.groupBox3.SuspendLayout();
      this.tableLayoutPanel4.SuspendLayout();
      this.groupBox6.SuspendLayout();
      this.groupBox2.SuspendLayout();
      this.tableLayoutPanel3.SuspendLayout();
      this.groupBox5.SuspendLayout();
      this.groupBox1.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.groupBox4.SuspendLayout();
      this.SuspendLayout();
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 1;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
      this.tableLayoutPanel1.Controls.Add(this.groupBox3, 0, 2);
      this.tableLayoutPanel1.Controls.Add(this.groupBox2, 0, 1);
      this.tableLayoutPanel1.Controls.Add(this.groupBox1, 0, 0);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 3;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
      this.tableLayoutPanel1.Size = new System.Drawing.Size(823, 558);
      this.tableLayoutPanel1.TabIndex = 0;
      // 
      // groupBox3
      // 
      this.groupBox3.Controls.Add(this.tableLayoutPanel4);
      this.groupBox3.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox3.Location = new System.Drawing.Point(3, 375);
      this.groupBox3.Name = "groupBox3";
      this.groupBox3.Size = new System.Drawing.Size(817, 180);
      this.groupBox3.TabIndex = 2;
      this.groupBox3.TabStop = false;
      this.groupBox3.Text = "Liquid Handlers";
      // 
      // tableLayoutPanel4
      // 
      this.tableLayoutPanel4.ColumnCount = 2;
      this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel4.Controls.Add(this.listViewRobots, 0, 0);
      this.tableLayoutPanel4.Controls.Add(this.groupBox6, 1, 0);
      this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel4.Location = new System.Drawing.Point(3, 16);
      this.tableLayoutPanel4.Name = "tableLayoutPanel4";
      this.tableLayoutPanel4.RowCount = 1;
      this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel4.Size = new System.Drawing.Size(811, 161);
      this.tableLayoutPanel4.TabIndex = 0;
      // 
      // listViewRobots
      // 
      this.listViewRobots.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listViewRobots.HideSelection = false;
      this.listViewRobots.LargeImageList = this.imageList32x32;
      this.listViewRobots.Location = new System.Drawing.Point(3, 3);
      this.listViewRobots.MultiSelect = false;
      this.listViewRobots.Name = "listViewRobots";
      this.listViewRobots.Size = new System.Drawing.Size(399, 155);
      this.listViewRobots.TabIndex = 0;
      this.listViewRobots.UseCompatibleStateImageBehavior = false;
      // 
      // imageList32x32
      // 
      this.imageList32x32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32x32.ImageStream")));
      this.imageList32x32.TransparentColor = System.Drawing.Color.Transparent;
      this.imageList32x32.Images.SetKeyName(0, "Headstage");
      this.imageList32x32.Images.SetKeyName(1, "Incub8-dis_32.png");
      this.imageList32x32.Images.SetKeyName(2, "LED");
      this.imageList32x32.Images.SetKeyName(3, "MEA-Xpress-dis_32.png");
      this.imageList32x32.Images.SetKeyName(4, "Headstage_selected");
      this.imageList32x32.Images.SetKeyName(5, "Incub8-en_32.png");
      this.imageList32x32.Images.SetKeyName(6, "LED_selected");
      this.imageList32x32.Images.SetKeyName(7, "MEA-Xpress-en_32.png");
      this.imageList32x32.Images.SetKeyName(8, "Headstage_in_use");
      this.imageList32x32.Images.SetKeyName(9, "Sysavik_in_use");
      this.imageList32x32.Images.SetKeyName(10, "LED_in_use");
      this.imageList32x32.Images.SetKeyName(11, "Liquid_in_use");
      // 
      // groupBox6
      // 
      this.groupBox6.Controls.Add(this.textBoxOpentronsApi);
      this.groupBox6.Controls.Add(this.label4);
      this.groupBox6.Controls.Add(this.comboBoxRightPipette);
      this.groupBox6.Controls.Add(this.label3);
      this.groupBox6.Controls.Add(this.comboBoxLeftPipette);
      this.groupBox6.Controls.Add(this.label2);
      this.groupBox6.Controls.Add(this.buttonRemoveRobot);
      this.groupBox6.Controls.Add(this.buttonAddNewRobot);
      this.groupBox6.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox6.Location = new System.Drawing.Point(408, 3);
      this.groupBox6.Name = "groupBox6";
      this.groupBox6.Size = new System.Drawing.Size(400, 155);
      this.groupBox6.TabIndex = 1;
      this.groupBox6.TabStop = false;
      this.groupBox6.Text = "Liquid Handler Settings";
      // 
      // comboBoxRightPipette
      // 
      this.comboBoxRightPipette.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxRightPipette.FormattingEnabled = true;
      this.comboBoxRightPipette.Location = new System.Drawing.Point(120, 60);
      this.comboBoxRightPipette.Name = "comboBoxRightPipette";
      this.comboBoxRightPipette.Size = new System.Drawing.Size(178, 21);
      this.comboBoxRightPipette.TabIndex = 23;
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(36, 63);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(68, 13);
      this.label3.TabIndex = 22;
      this.label3.Text = "Right Pipette";
      // 
      // comboBoxLeftPipette
      // 
      this.comboBoxLeftPipette.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxLeftPipette.FormattingEnabled = true;
      this.comboBoxLeftPipette.Location = new System.Drawing.Point(120, 31);
      this.comboBoxLeftPipette.Name = "comboBoxLeftPipette";
      this.comboBoxLeftPipette.Size = new System.Drawing.Size(178, 21);
      this.comboBoxLeftPipette.TabIndex = 21;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(43, 34);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(61, 13);
      this.label2.TabIndex = 20;
      this.label2.Text = "Left Pipette";
      // 
      // buttonRemoveRobot
      // 
      this.buttonRemoveRobot.Enabled = false;
      this.buttonRemoveRobot.Location = new System.Drawing.Point(153, 123);
      this.buttonRemoveRobot.Name = "buttonRemoveRobot";
      this.buttonRemoveRobot.Size = new System.Drawing.Size(75, 23);
      this.buttonRemoveRobot.TabIndex = 19;
      this.buttonRemoveRobot.Text = "Remove";
      this.buttonRemoveRobot.UseVisualStyleBackColor = true;
      // 
      // buttonAddNewRobot
      // 
      this.buttonAddNewRobot.Location = new System.Drawing.Point(46, 123);
      this.buttonAddNewRobot.Name = "buttonAddNewRobot";
      this.buttonAddNewRobot.Size = new System.Drawing.Size(75, 23);
      this.buttonAddNewRobot.TabIndex = 18;
      this.buttonAddNewRobot.Text = "Add New";
      this.buttonAddNewRobot.UseVisualStyleBackColor = true;
      this.buttonAddNewRobot.Click += new System.EventHandler(this.OnButtonAddNewRobotClick);
      // 
      // groupBox2
      // 
      this.groupBox2.Controls.Add(this.tableLayoutPanel3);
      this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox2.Location = new System.Drawing.Point(3, 189);
      this.groupBox2.Name = "groupBox2";
      this.groupBox2.Size = new System.Drawing.Size(817, 180);
      this.groupBox2.TabIndex = 1;
      this.groupBox2.TabStop = false;
      this.groupBox2.Text = "LED Stimulators";
      // 
      // tableLayoutPanel3
      // 
      this.tableLayoutPanel3.ColumnCount = 2;
      this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel3.Controls.Add(this.groupBox5, 1, 0);
      this.tableLayoutPanel3.Controls.Add(this.listViewLed, 0, 0);
      this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel3.Location = new System.Drawing.Point(3, 16);
      this.tableLayoutPanel3.Name = "tableLayoutPanel3";
      this.tableLayoutPanel3.RowCount = 1;
      this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel3.Size = new System.Drawing.Size(811, 161);
      this.tableLayoutPanel3.TabIndex = 0;
      // 
      // groupBox5
      // 
      this.groupBox5.Controls.Add(this.comboBoxLed3);
      this.groupBox5.Controls.Add(this.labelLed3);
      this.groupBox5.Controls.Add(this.comboBoxLed2);
      this.groupBox5.Controls.Add(this.labelLed2);
      this.groupBox5.Controls.Add(this.comboBoxLed1);
      this.groupBox5.Controls.Add(this.labelLed1);
      this.groupBox5.Controls.Add(this.radioButtonLed96);
      this.groupBox5.Controls.Add(this.radioButtonLed24);
      this.groupBox5.Controls.Add(this.buttonRemoveLed);
      this.groupBox5.Controls.Add(this.buttonAddNewLed);
      this.groupBox5.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox5.Location = new System.Drawing.Point(408, 3);
      this.groupBox5.Name = "groupBox5";
      this.groupBox5.Size = new System.Drawing.Size(400, 155);
      this.groupBox5.TabIndex = 0;
      this.groupBox5.TabStop = false;
      this.groupBox5.Text = "LED Stimulator Settings";
      // 
      // comboBoxLed3
      // 
      this.comboBoxLed3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxLed3.FormattingEnabled = true;
      this.comboBoxLed3.Location = new System.Drawing.Point(156, 77);
      this.comboBoxLed3.Name = "comboBoxLed3";
      this.comboBoxLed3.Size = new System.Drawing.Size(142, 21);
      this.comboBoxLed3.TabIndex = 17;
      // 
      // labelLed3
      // 
      this.labelLed3.AutoSize = true;
      this.labelLed3.Location = new System.Drawing.Point(107, 80);
      this.labelLed3.Name = "labelLed3";
      this.labelLed3.Size = new System.Drawing.Size(34, 13);
      this.labelLed3.TabIndex = 16;
      this.labelLed3.Text = "Led 3";
      // 
      // comboBoxLed2
      // 
      this.comboBoxLed2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxLed2.FormattingEnabled = true;
      this.comboBoxLed2.Location = new System.Drawing.Point(156, 50);
      this.comboBoxLed2.Name = "comboBoxLed2";
      this.comboBoxLed2.Size = new System.Drawing.Size(142, 21);
      this.comboBoxLed2.TabIndex = 15;
      // 
      // labelLed2
      // 
      this.labelLed2.AutoSize = true;
      this.labelLed2.Location = new System.Drawing.Point(107, 53);
      this.labelLed2.Name = "labelLed2";
      this.labelLed2.Size = new System.Drawing.Size(34, 13);
      this.labelLed2.TabIndex = 14;
      this.labelLed2.Text = "Led 2";
      // 
      // comboBoxLed1
      // 
      this.comboBoxLed1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxLed1.FormattingEnabled = true;
      this.comboBoxLed1.Location = new System.Drawing.Point(156, 23);
      this.comboBoxLed1.Name = "comboBoxLed1";
      this.comboBoxLed1.Size = new System.Drawing.Size(142, 21);
      this.comboBoxLed1.TabIndex = 13;
      // 
      // labelLed1
      // 
      this.labelLed1.AutoSize = true;
      this.labelLed1.Location = new System.Drawing.Point(107, 26);
      this.labelLed1.Name = "labelLed1";
      this.labelLed1.Size = new System.Drawing.Size(34, 13);
      this.labelLed1.TabIndex = 12;
      this.labelLed1.Text = "Led 1";
      // 
      // radioButtonLed96
      // 
      this.radioButtonLed96.AutoSize = true;
      this.radioButtonLed96.Location = new System.Drawing.Point(21, 46);
      this.radioButtonLed96.Name = "radioButtonLed96";
      this.radioButtonLed96.Size = new System.Drawing.Size(61, 17);
      this.radioButtonLed96.TabIndex = 11;
      this.radioButtonLed96.Text = "96 Well";
      this.radioButtonLed96.UseVisualStyleBackColor = true;
      this.radioButtonLed96.CheckedChanged += new System.EventHandler(this.OnRadioButtonLed96CheckedChanged);
      // 
      // radioButtonLed24
      // 
      this.radioButtonLed24.AutoSize = true;
      this.radioButtonLed24.Checked = true;
      this.radioButtonLed24.Location = new System.Drawing.Point(21, 23);
      this.radioButtonLed24.Name = "radioButtonLed24";
      this.radioButtonLed24.Size = new System.Drawing.Size(61, 17);
      this.radioButtonLed24.TabIndex = 10;
      this.radioButtonLed24.TabStop = true;
      this.radioButtonLed24.Text = "24 Well";
      this.radioButtonLed24.UseVisualStyleBackColor = true;
      this.radioButtonLed24.CheckedChanged += new System.EventHandler(this.OnRadioButton24WellCheckedChanged);
      // 
      // buttonRemoveLed
      // 
      this.buttonRemoveLed.Enabled = false;
      this.buttonRemoveLed.Location = new System.Drawing.Point(153, 118);
      this.buttonRemoveLed.Name = "buttonRemoveLed";
      this.buttonRemoveLed.Size = new System.Drawing.Size(75, 23);
      this.buttonRemoveLed.TabIndex = 9;
      this.buttonRemoveLed.Text = "Remove";
      this.buttonRemoveLed.UseVisualStyleBackColor = true;
      this.buttonRemoveLed.Click += new System.EventHandler(this.OnButtonRemoveLedClick);
      // 
      // buttonAddNewLed
      // 
      this.buttonAddNewLed.Location = new System.Drawing.Point(46, 118);
      this.buttonAddNewLed.Name = "buttonAddNewLed";
      this.buttonAddNewLed.Size = new System.Drawing.Size(75, 23);
      this.buttonAddNewLed.TabIndex = 8;
      this.buttonAddNewLed.Text = "Add New";
      this.buttonAddNewLed.UseVisualStyleBackColor = true;
      this.buttonAddNewLed.Click += new System.EventHandler(this.OnButtonAddNewLedClick);
      // 
      // listViewLed
      // 
      this.listViewLed.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listViewLed.HideSelection = false;
      this.listViewLed.LargeImageList = this.imageList32x32;
      this.listViewLed.Location = new System.Drawing.Point(3, 3);
      this.listViewLed.MultiSelect = false;
      this.listViewLed.Name = "listViewLed";
      this.listViewLed.Size = new System.Drawing.Size(399, 155);
      this.listViewLed.TabIndex = 1;
      this.listViewLed.UseCompatibleStateImageBehavior = false;
      this.listViewLed.SelectedIndexChanged += new System.EventHandler(this.OnListViewLedSelectedIndexChanged);
      // 
      // groupBox1
      // 
      this.groupBox1.Controls.Add(this.tableLayoutPanel2);
      this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox1.Location = new System.Drawing.Point(3, 3);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(817, 180);
      this.groupBox1.TabIndex = 0;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Headstages";
      // 
      // tableLayoutPanel2
      // 
      this.tableLayoutPanel2.ColumnCount = 2;
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel2.Controls.Add(this.groupBox4, 1, 0);
      this.tableLayoutPanel2.Controls.Add(this.listViewHeadstages, 0, 0);
      this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 16);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      this.tableLayoutPanel2.RowCount = 1;
      this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tableLayoutPanel2.Size = new System.Drawing.Size(811, 161);
      this.tableLayoutPanel2.TabIndex = 0;
      // 
      // groupBox4
      // 
      this.groupBox4.Controls.Add(this.buttonRemoveHeadstage);
      this.groupBox4.Controls.Add(this.buttonAddNewHeadstage);
      this.groupBox4.Controls.Add(this.comboBoxPlateType);
      this.groupBox4.Controls.Add(this.label1);
      this.groupBox4.Controls.Add(this.radioButtonIncub8);
      this.groupBox4.Controls.Add(this.radioButtonMea);
      this.groupBox4.Controls.Add(this.checkBoxPlate);
      this.groupBox4.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBox4.Location = new System.Drawing.Point(408, 3);
      this.groupBox4.Name = "groupBox4";
      this.groupBox4.Size = new System.Drawing.Size(400, 155);
      this.groupBox4.TabIndex = 0;
      this.groupBox4.TabStop = false;
      this.groupBox4.Text = "Headstage Settings";
      // 
      // buttonRemoveHeadstage
      // 
      this.buttonRemoveHeadstage.Enabled = false;
      this.buttonRemoveHeadstage.Location = new System.Drawing.Point(153, 116);
      this.buttonRemoveHeadstage.Name = "buttonRemoveHeadstage";
      this.buttonRemoveHeadstage.Size = new System.Drawing.Size(75, 23);
      this.buttonRemoveHeadstage.TabIndex = 7;
      this.buttonRemoveHeadstage.Text = "Remove";
      this.buttonRemoveHeadstage.UseVisualStyleBackColor = true;
      this.buttonRemoveHeadstage.Click += new System.EventHandler(this.OnButtonRemoveHeadstageClick);
      // 
      // buttonAddNewHeadstage
      // 
      this.buttonAddNewHeadstage.Location = new System.Drawing.Point(46, 116);
      this.buttonAddNewHeadstage.Name = "buttonAddNewHeadstage";
      this.buttonAddNewHeadstage.Size = new System.Drawing.Size(75, 23);
      this.buttonAddNewHeadstage.TabIndex = 6;
      this.buttonAddNewHeadstage.Text = "Add New";
      this.buttonAddNewHeadstage.UseVisualStyleBackColor = true;
      this.buttonAddNewHeadstage.Click += new System.EventHandler(this.OnButtonAddNewHeadstageClick);
      // 
      // comboBoxPlateType
      // 
      this.comboBoxPlateType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxPlateType.Enabled = false;
      this.comboBoxPlateType.FormattingEnabled = true;
      this.comboBoxPlateType.Location = new System.Drawing.Point(55, 77);
      this.comboBoxPlateType.Name = "comboBoxPlateType";
      this.comboBoxPlateType.Size = new System.Drawing.Size(243, 21);
      this.comboBoxPlateType.TabIndex = 5;
      this.comboBoxPlateType.SelectedIndexChanged += new System.EventHandler(this.ComboBoxPlateTypeOnSelectedIndexChanged);
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(18, 80);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(31, 13);
      this.label1.TabIndex = 4;
      this.label1.Text = "Plate";
      // 
      // radioButtonIncub8
      // 
      this.radioButtonIncub8.AutoSize = true;
      this.radioButtonIncub8.Location = new System.Drawing.Point(137, 38);
      this.radioButtonIncub8.Name = "radioButtonIncub8";
      this.radioButtonIncub8.Size = new System.Drawing.Size(58, 17);
      this.radioButtonIncub8.TabIndex = 3;
      this.radioButtonIncub8.Text = "Incub8";
      this.radioButtonIncub8.UseVisualStyleBackColor = true;
      // 
      // radioButtonMea
      // 
      this.radioButtonMea.AutoSize = true;
      this.radioButtonMea.Checked = true;
      this.radioButtonMea.Location = new System.Drawing.Point(21, 38);
      this.radioButtonMea.Name = "radioButtonMea";
      this.radioButtonMea.Size = new System.Drawing.Size(91, 17);
      this.radioButtonMea.TabIndex = 2;
      this.radioButtonMea.TabStop = true;
      this.radioButtonMea.Text = "Multiwell-MEA";
      this.radioButtonMea.UseVisualStyleBackColor = true;
      // 
      // checkBoxPlate
      // 
      this.checkBoxPlate.AutoSize = true;
      this.checkBoxPlate.Checked = true;
      this.checkBoxPlate.CheckState = System.Windows.Forms.CheckState.Checked;
      this.checkBoxPlate.Location = new System.Drawing.Point(315, 79);
      this.checkBoxPlate.Name = "checkBoxPlate";
      this.checkBoxPlate.Size = new System.Drawing.Size(64, 17);
      this.checkBoxPlate.TabIndex = 1;
      this.checkBoxPlate.Text = "Inserted";
      this.checkBoxPlate.UseVisualStyleBackColor = true;
      this.checkBoxPlate.CheckedChanged += new System.EventHandler(this.OnCheckBoxPlateCheckedChanged);
      // 
      // listViewHeadstages
      // 
      this.listViewHeadstages.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listViewHeadstages.HideSelection = false;
      this.listViewHeadstages.LargeImageList = this.imageList32x32;
      this.listViewHeadstages.Location = new System.Drawing.Point(3, 3);
      this.listViewHeadstages.MultiSelect = false;
      this.listViewHeadstages.Name = "listViewHeadstages";
      this.listViewHeadstages.Size = new System.Drawing.Size(399, 155);
      this.listViewHeadstages.TabIndex = 1;
      this.listViewHeadstages.UseCompatibleStateImageBehavior = false;
      this.listViewHeadstages.SelectedIndexChanged += new System.EventHandler(this.OnListViewHeadstagesSelectedIndexChanged);
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(42, 93);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(62, 13);
      this.label4.TabIndex = 24;
      this.label4.Text = "API Version";
      // 
      // textBoxOpentronsApi
      // 
      this.textBoxOpentronsApi.Location = new System.Drawing.Point(120, 90);
      this.textBoxOpentronsApi.Name = "textBoxOpentronsApi";
      this.textBoxOpentronsApi.Size = new System.Drawing.Size(100, 20);
      this.textBoxOpentronsApi.TabIndex = 25;
      this.textBoxOpentronsApi.Text = "3.21.2";
      // 
      // HardwareSimulationDlg
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(823, 558);
      this.ControlBox = false;
      this.Controls.Add(this.tableLayoutPanel1);
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Name = "HardwareSimulationDlg";
      this.Text = "Multiwell Hardware Simulator";
      this.tableLayoutPanel1.ResumeLayout(false);
      this.groupBox3.ResumeLayout(false);
      this.tableLayoutPanel4.ResumeLayout(false);
      this.groupBox6.ResumeLayout(false);
      this.groupBox6.PerformLayout();
      this.groupBox2.ResumeLayout(false);
      this.tableLayoutPanel3.ResumeLayout(false);
      this.groupBox5.ResumeLayout(false);
      this.groupBox5.PerformLayout();
      this.groupBox1.ResumeLayout(false);
      this.tableLayoutPanel2.ResumeLayout(false);
      this.groupBox4.ResumeLayout(false);
      this.groupBox4.PerformLayout();
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.GroupBox groupBox3;
    private System.Windows.Forms.GroupBox groupBox2;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    private System.Windows.Forms.GroupBox groupBox4;
    private System.Windows.Forms.ListView listViewHeadstages;
    private System.Windows.Forms.CheckBox checkBoxPlate;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
    private System.Windows.Forms.GroupBox groupBox5;
    private System.Windows.Forms.RadioButton radioButtonLed96;
    private System.Windows.Forms.RadioButton radioButtonLed24;
    private System.Windows.Forms.Button buttonAddNewLed;
    private System.Windows.Forms.ListView listViewLed;
    private System.Windows.Forms.Button buttonAddNewHeadstage;
    private System.Windows.Forms.ComboBox comboBoxPlateType;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.RadioButton radioButtonIncub8;
    private System.Windows.Forms.RadioButton radioButtonMea;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
    private System.Windows.Forms.ComboBox comboBoxLed3;
    private System.Windows.Forms.Label labelLed3;
    private System.Windows.Forms.ComboBox comboBoxLed2;
    private System.Windows.Forms.Label labelLed2;
    private System.Windows.Forms.ComboBox comboBoxLed1;
    private System.Windows.Forms.Label labelLed1;
    private System.Windows.Forms.ListView listViewRobots;
    private System.Windows.Forms.GroupBox groupBox6;
    private System.Windows.Forms.Button buttonAddNewRobot;
    private System.Windows.Forms.ComboBox comboBoxRightPipette;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.ComboBox comboBoxLeftPipette;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Button buttonRemoveRobot;
    private System.Windows.Forms.Button buttonRemoveLed;
    private System.Windows.Forms.Button buttonRemoveHeadstage;
    private System.Windows.Forms.ImageList imageList32x32;
    private System.Windows.Forms.TextBox textBoxOpentronsApi;
    private System.Windows.Forms.Label label4;
  }
}
