using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GalmeNex;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// A group box is shown only when its info object is non-null and has at least one firmware
    /// version; otherwise it is hidden and takes no height.
    /// </summary>
    public class AboutDlg : Form
    {
        /// <summary>
        /// Data source that the user selected.
        /// </summary>
        private GalmeNex.DataSourceSettings dataSourceInfo;

        /// <summary>
        /// LED stimulator that the user selected.
        /// </summary>
        private GalmeNex.InfoLedStimulator ledStimulatorInfo;

        private IContainer components;
        private TableLayoutPanel tableLayoutPanel;
        private PictureBox pictureBox1;
        private Panel panel1;
        private Label labelCopyright;
        private Label labelCompany;
        private Label labelVersion;
        private Label labelSoftware;
        private GroupBox groupBoxMultiwellDevice;
        private GroupBox groupBoxLedDevice;

        /// <summary>
        /// Indicates whether the dialog window is shown.
        /// </summary>
        public static bool IsShowing { get; private set; }

        /// <summary>
        /// Gets or sets the data source that the user selected and to show information.
        /// </summary>
        public DataSourceSettings DataSourceInfo
        {
            get { return this.dataSourceInfo; }
            // Rebuilds the labels and recomputes the height on every assignment. Assigning null
            // hides the multiwell box and removes its share of the height.
            set
            {
                this.dataSourceInfo = value;
                this.PopulateMultiwellDeviceInfo();
                this.UpdateDialogHeight();
            }
        }

        /// <summary>
        /// Gets or sets the LED stimulator that user have selected.
        /// </summary>
        public InfoLedStimulator LedStimulatorInfo
        {
            get { return this.ledStimulatorInfo; }
            set
            {
                this.ledStimulatorInfo = value;
                this.PopulateLEDInfo();
                this.UpdateDialogHeight();
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="AboutDlg"/> class and ensures that it is
        /// shown at the mouse's current position.
        /// </summary>
        public AboutDlg()
        {
            // Location is only honoured when StartPosition is Manual. MousePosition is in screen
            // coordinates, so the window's top-left corner lands at the cursor.
            this.StartPosition = FormStartPosition.Manual;
            this.Location      = MousePosition;
            this.InitializeComponent();

            // IsShowing is static and shared by all instances, so creating a new dialog clears it
            // even while another one is open.
            IsShowing                = false;
            this.labelSoftware.Text  = Application.ProductName;
            this.labelVersion.Text   = Application.ProductVersion;

            // GetCustomAttributes returns an empty array when the attribute is absent; the label
            // then shows an empty string instead of its designer placeholder.
            object[] companyAttribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            this.labelCompany.Text    = (companyAttribute.Length == 0) ? "" : ((AssemblyCompanyAttribute)companyAttribute[0]).Company;

            object[] copyrightAttribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            this.labelCopyright.Text    = (copyrightAttribute.Length == 0) ? "" : ((AssemblyCopyrightAttribute)copyrightAttribute[0]).Copyright;
        }

        #region Event handlers

        /// <summary>
        /// This function is called when the form has been loaded.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Empty payload</param>
        private void OnAboutDlgLoad(object sender, EventArgs e)
        {
            // Load runs before the form first appears, so properties set between construction and
            // Show are laid out here.
            IsShowing = true;
            this.PopulateMultiwellDeviceInfo();
            this.PopulateLEDInfo();
            this.UpdateDialogHeight();
        }

        /// <summary>
        /// This function is called when the form has been closed.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Empty payload</param>
        private void OnAboutDlgFormClosed(object sender, FormClosedEventArgs e)
        {
            IsShowing = false;
        }

        #endregion Event handlers

        #region Populate

        /// <summary>
        /// Populates the multiwell device's information to the dialog window.
        /// </summary>
        private void PopulateMultiwellDeviceInfo()
        {
            // Hidden whenever HasMultiwellDeviceInfos is false, even when a serial number is
            // present.
            if (!this.HasMultiwellDeviceInfos())
            {
                this.groupBoxMultiwellDevice.Visible = false;
                return;
            }

            this.groupBoxMultiwellDevice.Visible = true;
            // Disposing a control removes it from its parent's Controls, so the count shrinks and
            // the loop ends. This clears labels from any earlier call so repeated assignments
            // don't stack duplicates.
            while (this.groupBoxMultiwellDevice.Controls.Count > 0)
            {
                this.groupBoxMultiwellDevice.Controls[0].Dispose();
            }

            // Serial number
            Label snNameLabel  = new Label();
            snNameLabel.Text   = "S/N:";
            // Rows start at y=25 and are 20 pixels apart, with names at x=20 and values at x=80.
            // The serial number takes row 0, so the first firmware version is at y=45 and the
            // third at y=85.
            snNameLabel.Location = new Point(20, 25);
            this.groupBoxMultiwellDevice.Controls.Add(snNameLabel);
            snNameLabel.BringToFront();

            Label snLabel      = new Label();
            snLabel.Text       = this.DataSourceInfo.SerialNumber;
            snLabel.Location   = new Point(80, 25);
            this.groupBoxMultiwellDevice.Controls.Add(snLabel);
            snLabel.BringToFront();

            // Firmware versions
            int index = 1;
            // Rows follow the collection's enumeration order.
            foreach (KeyValuePair<string, string> version in this.DataSourceInfo.FirmwareVersions)
            {
                Label nameLabel      = new Label();
                nameLabel.Text       = version.Key + ":";
                nameLabel.Location   = new Point(20, 25 + 20 * (index));
                this.groupBoxMultiwellDevice.Controls.Add(nameLabel);
                nameLabel.BringToFront();

                Label versionLabel      = new Label();
                versionLabel.Text       = version.Value;
                versionLabel.Location   = new Point(80, 25 + 20 * (index));
                this.groupBoxMultiwellDevice.Controls.Add(versionLabel);
                versionLabel.BringToFront();
                index++;
            }
        }

        /// <summary>
        /// Check whether any multiwell device's information.
        /// </summary>
        /// <returns><c>True</c>, when the information present otherwise <c>False</c></returns>
        private bool HasMultiwellDeviceInfos()
        {
            // If DataSourceInfo is null, the null-conditional yields null, so the comparison is
            // false and Count is never read.
            return this.DataSourceInfo?.FirmwareVersions != null && this.DataSourceInfo.FirmwareVersions.Count != 0;
        }

        /// <summary>
        /// Populates the LED's information to the dialog window.
        /// </summary>
        private void PopulateLEDInfo()
        {
            if (!this.HasLedInfos())
            {
                this.groupBoxLedDevice.Visible = false;
                return;
            }

            // Same clear-and-rebuild steps as the multiwell box, plus one row per LED.
            this.groupBoxLedDevice.Visible = true;
            while (this.groupBoxLedDevice.Controls.Count > 0)
            {
                this.groupBoxLedDevice.Controls[0].Dispose();
            }

            // Serial number
            Label snNameLabel  = new Label();
            snNameLabel.Text   = "S/N:";
            snNameLabel.Location = new Point(20, 25);
            this.groupBoxLedDevice.Controls.Add(snNameLabel);
            snNameLabel.BringToFront();

            Label snLabel      = new Label();
            snLabel.Text       = this.LedStimulatorInfo.SerialNumber;
            snLabel.Location   = new Point(80, 25);
            this.groupBoxLedDevice.Controls.Add(snLabel);
            snLabel.BringToFront();

            // Firmware versions
            int index = 1;
            foreach (KeyValuePair<string, string> version in this.LedStimulatorInfo.FirmwareVersions)
            {
                Label nameLabel      = new Label();
                nameLabel.Text       = version.Key + ":";
                nameLabel.Location   = new Point(20, 25 + 20 * (index));
                this.groupBoxLedDevice.Controls.Add(nameLabel);
                nameLabel.BringToFront();

                Label versionLabel      = new Label();
                versionLabel.Text       = version.Value;
                versionLabel.Location   = new Point(80, 25 + 20 * (index));
                this.groupBoxLedDevice.Controls.Add(versionLabel);
                versionLabel.BringToFront();
                index++;
            }

            // LEDs
            foreach (InfoLed led in this.LedStimulatorInfo.Leds)
            {
                Label nameLabel      = new Label();
                nameLabel.Text       = "LED " + led.ID + ":";
                nameLabel.Location   = new Point(20, 25 + 20 * (index));
                this.groupBoxLedDevice.Controls.Add(nameLabel);
                nameLabel.BringToFront();

                Label versionLabel      = new Label();
                versionLabel.Text       = $"{led.Name} ({led.Wavelength} nm)";
                versionLabel.Location   = new Point(80, 25 + 20 * (index));
                // Only the LED value label auto-sizes, since "name (wavelength nm)" can be wider
                // than a default label.
                versionLabel.AutoSize   = true;
                this.groupBoxLedDevice.Controls.Add(versionLabel);
                versionLabel.BringToFront();
                index++;
            }
        }

        /// <summary>
        /// Check whether any LED's information.
        /// </summary>
        /// <returns><c>True</c>, when the information present otherwise <c>False</c></returns>
        private bool HasLedInfos()
        {
            // Visibility depends only on FirmwareVersions. LEDs are listed only when at least one
            // firmware version exists.
            return this.LedStimulatorInfo?.FirmwareVersions != null && this.LedStimulatorInfo.FirmwareVersions.Count != 0;
        }

        /// <summary>
        /// Updates the dialog height in relation of received devices informations.
        /// </summary>
        private void UpdateDialogHeight()
        {
            // The base height of 300 covers the picture and the four text labels. Each visible box
            // adds 50 plus 20 per row, and the box itself is 40 plus 20 per row. Example: two
            // multiwell firmware versions give 3 rows, so the dialog is 410 and the box is 100.
            int dialogHeight = 300;
            if (HasMultiwellDeviceInfos())
            {
                dialogHeight += 50 + ((this.DataSourceInfo.FirmwareVersions.Count + 1) * 20);
                this.groupBoxMultiwellDevice.Height = 40 + ((this.DataSourceInfo.FirmwareVersions.Count + 1) * 20);
            }

            if (HasLedInfos())
            {
                // Rows are the firmware versions, plus the serial-number row, plus the LEDs.
                // Example: one version and three LEDs give 5 rows, so the dialog gains 150 and the
                // box is 140 pixels tall.
                int heightOffset = this.LedStimulatorInfo.FirmwareVersions.Count + 1 + this.LedStimulatorInfo.Leds.Count;
                dialogHeight += 50 + (heightOffset * 20);
                this.groupBoxLedDevice.Height = 40 + (heightOffset * 20);
            }

            // Set before the placement below, so panel1, which is docked to fill, has its new
            // height when it is read.
            this.Height = dialogHeight;

            // When only the LED box is shown, it is anchored 10 pixels above the bottom of panel1,
            // filling the space the hidden multiwell box would use.
            if (!HasMultiwellDeviceInfos() && HasLedInfos())
            {
                this.groupBoxLedDevice.Top = this.panel1.Height - this.groupBoxLedDevice.Height - 10;
            }

            // When both boxes are shown, the LED box goes 10 pixels below the multiwell box, which
            // keeps its designer position. The LED box's own height was updated above, so only Top
            // changes here.
            if (HasMultiwellDeviceInfos() && HasLedInfos())
            {
                this.groupBoxLedDevice.Top = this.groupBoxMultiwellDevice.Bottom + 10;
            }
        }

        #endregion Populate

        #region Designer

        /// <summary>
        /// Releases the resources used by the dialog.
        /// </summary>
        /// <param name="disposing"><c>True</c> to release managed resources as well</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not from the finalizer. The base
            // call still releases the child controls.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and arranges the controls of the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutDlg));
            this.tableLayoutPanel        = new TableLayoutPanel();
            this.pictureBox1             = new PictureBox();
            this.panel1                  = new Panel();
            this.groupBoxLedDevice       = new GroupBox();
            this.groupBoxMultiwellDevice = new GroupBox();
            this.labelCopyright          = new Label();
            this.labelCompany            = new Label();
            this.labelVersion            = new Label();
            this.labelSoftware           = new Label();
            this.tableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            // tableLayoutPanel
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.pictureBox1, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel.Dock     = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point(0, 0);
            this.tableLayoutPanel.Name     = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 102F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.Size     = new Size(262, 481);
            this.tableLayoutPanel.TabIndex = 0;

            // pictureBox1
            this.pictureBox1.Dock     = DockStyle.Fill;
            this.pictureBox1.Image    = (Image)resources.GetObject("pictureBox1.Image");
            this.pictureBox1.Location = new Point(3, 3);
            this.pictureBox1.Name     = "pictureBox1";
            this.pictureBox1.Size     = new Size(256, 96);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop  = false;

            // panel1
            this.panel1.Controls.Add(this.groupBoxLedDevice);
            this.panel1.Controls.Add(this.groupBoxMultiwellDevice);
            this.panel1.Controls.Add(this.labelCopyright);
            this.panel1.Controls.Add(this.labelCompany);
            this.panel1.Controls.Add(this.labelVersion);
            this.panel1.Controls.Add(this.labelSoftware);
            this.panel1.Dock     = DockStyle.Fill;
            this.panel1.Location = new Point(3, 105);
            this.panel1.Name     = "panel1";
            this.panel1.Size     = new Size(256, 373);
            this.panel1.TabIndex = 1;

            // groupBoxLedDevice
            this.groupBoxLedDevice.Location = new Point(20, 267);
            this.groupBoxLedDevice.Name     = "groupBoxLedDevice";
            this.groupBoxLedDevice.Size     = new Size(213, 97);
            this.groupBoxLedDevice.TabIndex = 5;
            this.groupBoxLedDevice.TabStop  = false;
            this.groupBoxLedDevice.Text     = "LED Device";

            // groupBoxMultiwellDevice
            this.groupBoxMultiwellDevice.Location = new Point(20, 151);
            this.groupBoxMultiwellDevice.Name     = "groupBoxMultiwellDevice";
            this.groupBoxMultiwellDevice.Size     = new Size(213, 110);
            this.groupBoxMultiwellDevice.TabIndex = 4;
            this.groupBoxMultiwellDevice.TabStop  = false;
            this.groupBoxMultiwellDevice.Text     = "Multiwell-MEA Device";

            // labelCopyright
            this.labelCopyright.AutoSize = true;
            this.labelCopyright.Location = new Point(25, 116);
            this.labelCopyright.Name     = "labelCopyright";
            this.labelCopyright.Size     = new Size(54, 13);
            this.labelCopyright.TabIndex = 3;
            this.labelCopyright.Text     = "Copyright:";

            // labelCompany
            this.labelCompany.AutoSize = true;
            this.labelCompany.Location = new Point(25, 88);
            this.labelCompany.Name     = "labelCompany";
            this.labelCompany.Size     = new Size(54, 13);
            this.labelCompany.TabIndex = 2;
            this.labelCompany.Text     = "Company:";

            // labelVersion
            this.labelVersion.AutoSize = true;
            this.labelVersion.Location = new Point(25, 60);
            this.labelVersion.Name     = "labelVersion";
            this.labelVersion.Size     = new Size(45, 13);
            this.labelVersion.TabIndex = 1;
            this.labelVersion.Text     = "Version:";

            // labelSoftware
            this.labelSoftware.AutoSize = true;
            this.labelSoftware.Location = new Point(25, 32);
            this.labelSoftware.Name     = "labelSoftware";
            this.labelSoftware.Size     = new Size(52, 13);
            this.labelSoftware.TabIndex = 0;
            this.labelSoftware.Text     = "Software:";

            // AboutDlg
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode       = AutoScaleMode.Font;
            this.ClientSize          = new Size(262, 481);
            this.Controls.Add(this.tableLayoutPanel);
            this.Icon        = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name        = "AboutDlg";
            this.Text        = "About";
            this.FormClosed += new FormClosedEventHandler(this.OnAboutDlgFormClosed);
            this.Load       += new EventHandler(this.OnAboutDlgLoad);
            this.tableLayoutPanel.ResumeLayout(false);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion Designer
    }
}
