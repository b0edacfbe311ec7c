/*
 * A form that registers a product license in one of two modes. In online mode it sends the masked
 * key to the helper. In offline mode it builds a request string, takes a pasted response and
 * strips its banner lines. The radio handlers show or hide the offline panel and resize the
 * window. The Register button's enabled state is recomputed from whether the key is complete and
 * whether the response contains the footer text. Register validates the license through the helper
 * and sets DialogResult to OK or No.
 */
using Multiwell.License;
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Branelor.MultiwellScreen.Utilities;

namespace Branelor.MultiwellScreen.Dialogs
{
    public class LicenseRegistrationDlg : Form
    {
        /// <summary>
        /// Matched with Contains, so a response counts as complete once "END" appears anywhere in
        /// it.
        /// </summary>
        private const string Footer = "END";
        private LicenseHelper licenseHelper;

        public LicenseRegistrationDlg(ILicenseHelper helper)
        {
            InitializeComponent();

            licenseHelper = helper as LicenseHelper;

            // Neither mode starts selected, so key entry and Register stay disabled until a radio
            // button is chosen; height 350 shows only the top group.
            OnlineButton.Checked = false;
            OfflineButton.Checked = false;
            RegisterButton.Enabled = false;
            OfflineGroupBox.Visible = false;
            LicensePopulate.Visible = false;
            LicenseKey.Enabled = false;
            LicenseRequestBox.Text = string.Empty;
            LicenseResponseBox.Text = string.Empty;
            Size = new System.Drawing.Size(860, 350);
        }

        private void OnlineButton_CheckedChanged(object sender, EventArgs e)
        {
            OfflineGroupBox.Visible = false;
            RegisterButton.Enabled = false;
            LicensePopulate.Visible = false;
            LicenseKey.Enabled = true;
            Size = new System.Drawing.Size(860, 350);
        }

        private void OfflineButton_CheckedChanged(object sender, EventArgs e)
        {
            OfflineGroupBox.Visible = true;
            // Re-entering offline mode keeps a response that was already pasted usable.
            RegisterButton.Enabled = LicenseResponseBox.Text.Contains(Footer);
            LicensePopulate.Visible = true;
            LicensePopulate.Enabled = LicenseKey.MaskFull;
            LicenseKey.Enabled = true;
            Size = new System.Drawing.Size(860, 785);
        }

        private async void RegisterButton_Click(object sender, EventArgs e)
        {
            var result = new LicenseResult { HasValidLicense = false };
            var license = string.Empty;

            // The offline panel's visibility doubles as the mode flag.
            if (OfflineGroupBox.Visible)
            {
                // Both patterns require CRLF line endings; a response of the form "----------
                // BEGIN X LICENSE ----------\r\nBODY\r\n---------- END X LICENSE ----------"
                // reduces to "BODY".
                license = Regex.Replace(LicenseResponseBox.Text, @"---------- BEGIN .+ LICENSE ----------\r\n", "");
                license = Regex.Replace(license, @"\r\n---------- END .+ LICENSE ----------", "");
            }
            else
            {
                license = await licenseHelper.RequestLicense(LicenseKey.Text);
            }

            result = licenseHelper.ValidateLicense(license);

            // A failed validation returns No rather than Cancel, which lets a caller tell it apart
            // from the Cancel button.
            DialogResult = result.HasValidLicense ? DialogResult.OK : DialogResult.No;
        }

        private void LicenseServerLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(LicenseServerLink.Text);
        }

        private void LicensePopulate_Click(object sender, EventArgs e)
        {
            LicenseResponseBox.Text = "";
            LicenseRequestBox.Text = licenseHelper.GetRequestString(LicenseKey.Text);
        }

        private void LicenseResponseBox_Changed(object sender, EventArgs e)
        {
            var hasFooter = LicenseResponseBox.Text.Contains(Footer);
            RegisterButton.Enabled = hasFooter;
        }

        /// <summary>
        /// Wired to TextChanged, so it reruns on every keystroke. MaskFull is true only when all 25
        /// mask characters are filled. In offline mode, Register waits for the response box instead
        /// of the key.
        /// </summary>
        private void LicenseKey_Validated(object sender, EventArgs e)
        {
            LicensePopulate.Enabled = LicenseKey.MaskFull;
            RegisterButton.Enabled = LicenseKey.MaskFull && !OfflineGroupBox.Visible;
            // Clears a request string generated from a key that is no longer complete.
            if (!LicensePopulate.Enabled && OfflineGroupBox.Visible)
            {
                LicenseRequestBox.Text = "";
            }
        }

        #region Designer Code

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseRegistrationDlg));
            groupBox1 = new GroupBox();
            OnlineButton = new RadioButton();
            OfflineButton = new RadioButton();
            LicensePopulate = new Button();
            LicenseKey = new MaskedTextBox();
            RegisterButton = new Button();
            label2 = new Label();
            groupBox2 = new GroupBox();
            label1 = new Label();
            OfflineGroupBox = new GroupBox();
            LicenseResponseBox = new TextBox();
            label4 = new Label();
            LicenseRequestBox = new TextBox();
            label3 = new Label();
            label5 = new Label();
            label6 = new Label();
            LicenseServerLink = new LinkLabel();
            label7 = new Label();
            CancelButton = new Button();
            flowLayoutPanel1 = new FlowLayoutPanel();
            panel1 = new Panel();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            OfflineGroupBox.SuspendLayout();
            flowLayoutPanel1.SuspendLayout();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(LicensePopulate);
            groupBox1.Controls.Add(LicenseKey);
            groupBox1.Controls.Add(RegisterButton);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(groupBox2);
            groupBox1.Controls.Add(label1);
            groupBox1.Location = new System.Drawing.Point(16, 15);
            groupBox1.Margin = new Padding(4);
            groupBox1.Name = "groupBox1";
            groupBox1.Padding = new Padding(4);
            groupBox1.Size = new System.Drawing.Size(815, 220);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            // 
            // LicensePopulate
            // 
            LicensePopulate.Location = new System.Drawing.Point(344, 161);
            LicensePopulate.Name = "LicensePopulate";
            LicensePopulate.Size = new System.Drawing.Size(224, 48);
            LicensePopulate.TabIndex = 6;
            LicensePopulate.Text = "Populate";
            LicensePopulate.UseVisualStyleBackColor = true;
            LicensePopulate.Click += LicensePopulate_Click;
            // 
            // LicenseKey
            // 
            LicenseKey.Location = new System.Drawing.Point(13, 182);
            LicenseKey.Mask = ">AAAAA-AAAAA-AAAAA-AAAAA-AAAAA";
            LicenseKey.Name = "LicenseKey";
            LicenseKey.Size = new System.Drawing.Size(325, 23);
            LicenseKey.TabIndex = 5;
            LicenseKey.TextChanged += LicenseKey_Validated;
            // 
            // RegisterButton
            // 
            RegisterButton.Location = new System.Drawing.Point(574, 162);
            RegisterButton.Name = "RegisterButton";
            RegisterButton.Size = new System.Drawing.Size(224, 48);
            RegisterButton.TabIndex = 4;
            RegisterButton.Text = "Register";
            RegisterButton.UseVisualStyleBackColor = true;
            RegisterButton.Click += RegisterButton_Click;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label2.Location = new System.Drawing.Point(9, 158);
            label2.Margin = new Padding(4, 0, 4, 0);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(225, 20);
            label2.TabIndex = 2;
            label2.Text = "Enter the software license key:";
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(OnlineButton);
            groupBox2.Controls.Add(OfflineButton);
            groupBox2.Location = new System.Drawing.Point(13, 49);
            groupBox2.Margin = new Padding(4);
            groupBox2.Name = "groupBox2";
            groupBox2.Padding = new Padding(4);
            groupBox2.Size = new System.Drawing.Size(785, 105);
            groupBox2.TabIndex = 1;
            groupBox2.TabStop = false;
            // 
            // OnlineButton
            // 
            OnlineButton.AutoSize = true;
            OnlineButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            OnlineButton.Location = new System.Drawing.Point(9, 59);
            OnlineButton.Margin = new Padding(4);
            OnlineButton.Name = "OnlineButton";
            OnlineButton.Size = new System.Drawing.Size(233, 21);
            OnlineButton.TabIndex = 1;
            OnlineButton.Text = "I activate online (Recommended)";
            OnlineButton.UseVisualStyleBackColor = true;
            OnlineButton.CheckedChanged += OnlineButton_CheckedChanged;
            // 
            // OfflineButton
            // 
            OfflineButton.AutoSize = true;
            OfflineButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            OfflineButton.Location = new System.Drawing.Point(9, 25);
            OfflineButton.Margin = new Padding(4);
            OfflineButton.Name = "OfflineButton";
            OfflineButton.Size = new System.Drawing.Size(348, 21);
            OfflineButton.TabIndex = 0;
            OfflineButton.Text = "I am offline and would like to do manual registration";
            OfflineButton.UseVisualStyleBackColor = true;
            OfflineButton.CheckedChanged += OfflineButton_CheckedChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            label1.Location = new System.Drawing.Point(8, 20);
            label1.Margin = new Padding(4, 0, 4, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(339, 20);
            label1.TabIndex = 0;
            label1.Text = "Please select an option to activate the product.";
            // 
            // OfflineGroupBox
            // 
            OfflineGroupBox.Controls.Add(label6);
            OfflineGroupBox.Controls.Add(LicenseServerLink);
            OfflineGroupBox.Controls.Add(label5);
            OfflineGroupBox.Controls.Add(LicenseResponseBox);
            OfflineGroupBox.Controls.Add(label4);
            OfflineGroupBox.Controls.Add(LicenseRequestBox);
            OfflineGroupBox.Controls.Add(label3);
            OfflineGroupBox.Location = new System.Drawing.Point(3, 3);
            OfflineGroupBox.Name = "OfflineGroupBox";
            OfflineGroupBox.Size = new System.Drawing.Size(815, 431);
            OfflineGroupBox.TabIndex = 1;
            OfflineGroupBox.TabStop = false;
            // 
            // LicenseResponseBox
            // 
            LicenseResponseBox.Location = new System.Drawing.Point(13, 252);
            LicenseResponseBox.Multiline = true;
            LicenseResponseBox.Name = "LicenseResponseBox";
            LicenseResponseBox.Size = new System.Drawing.Size(786, 164);
            LicenseResponseBox.TabIndex = 3;
            LicenseResponseBox.TextChanged += LicenseResponseBox_Changed;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(10, 206);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(43, 17);
            label4.TabIndex = 2;
            label4.Text = "Go to";
            // 
            // LicenseRequestBox
            // 
            LicenseRequestBox.Location = new System.Drawing.Point(12, 39);
            LicenseRequestBox.Multiline = true;
            LicenseRequestBox.Name = "LicenseRequestBox";
            LicenseRequestBox.Size = new System.Drawing.Size(786, 164);
            LicenseRequestBox.TabIndex = 1;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(10, 19);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(114, 17);
            label3.TabIndex = 0;
            label3.Text = "License Request";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(11, 232);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(207, 17);
            label5.TabIndex = 4;
            label5.Text = "License response from website:";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(299, 206);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(390, 17);
            label6.TabIndex = 6;
            label6.Text = "to get a license. Copy and paste the license response below.";
            // 
            // LicenseServerLink
            // 
            LicenseServerLink.AutoSize = true;
            LicenseServerLink.Location = new System.Drawing.Point(52, 206);
            LicenseServerLink.Name = "LicenseServerLink";
            LicenseServerLink.Size = new System.Drawing.Size(249, 17);
            LicenseServerLink.TabIndex = 5;
            LicenseServerLink.TabStop = true;
            LicenseServerLink.Text = "https://license.vendor.example/";
            LicenseServerLink.LinkClicked += LicenseServerLink_LinkClicked;
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(9, 22);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(274, 17);
            label7.TabIndex = 2;
            label7.Text = "Need assistance? Please contact support.";
            // 
            // CancelButton
            // 
            CancelButton.DialogResult = DialogResult.Cancel;
            CancelButton.Location = new System.Drawing.Point(575, 6);
            CancelButton.Name = "CancelButton";
            CancelButton.Size = new System.Drawing.Size(224, 48);
            CancelButton.TabIndex = 5;
            CancelButton.Text = "Cancel";
            CancelButton.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Controls.Add(OfflineGroupBox);
            flowLayoutPanel1.Controls.Add(panel1);
            flowLayoutPanel1.Location = new System.Drawing.Point(12, 239);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(818, 505);
            flowLayoutPanel1.TabIndex = 6;
            // 
            // panel1
            // 
            panel1.Controls.Add(label7);
            panel1.Controls.Add(CancelButton);
            panel1.Location = new System.Drawing.Point(3, 440);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(799, 53);
            panel1.TabIndex = 7;
            // 
            // LicenseRegistrationDlg
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new System.Drawing.Size(845, 745);
            Controls.Add(flowLayoutPanel1);
            Controls.Add(groupBox1);
            Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "LicenseRegistrationDlg";
            Text = "License Registration";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            OfflineGroupBox.ResumeLayout(false);
            OfflineGroupBox.PerformLayout();
            flowLayoutPanel1.ResumeLayout(false);
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
        }
        #endregion
               
        #region
        private System.ComponentModel.IContainer components;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Label label1;
        private RadioButton OfflineButton;
        private Label label2;
        private RadioButton OnlineButton;
        private Button RegisterButton;
        private GroupBox OfflineGroupBox;
        private Label label3;
        private Label label5;
        private TextBox LicenseResponseBox;
        private Label label4;
        private TextBox LicenseRequestBox;
        private Label label6;
        private LinkLabel LicenseServerLink;
        private Label label7;
        private Button CancelButton;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel panel1;
        private MaskedTextBox LicenseKey;
        private Button LicensePopulate;
        #endregion
    }
}
