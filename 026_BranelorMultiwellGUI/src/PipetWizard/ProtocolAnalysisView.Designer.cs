namespace Branelor.Multiwell.GUI.PipetWizard
{
    partial class ProtocolAnalysisView
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanelUploading = new System.Windows.Forms.TableLayoutPanel();
            this.labelUploading = new System.Windows.Forms.Label();
            this.progressBarProgress = new System.Windows.Forms.ProgressBar();
            this.tableLayoutPanelError = new System.Windows.Forms.TableLayoutPanel();
            this.labelScriptErrorTitle = new System.Windows.Forms.Label();
            this.richTextBoxErrors = new System.Windows.Forms.RichTextBox();
            this.buttonSaveError = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanelUploading.SuspendLayout();
            this.tableLayoutPanelError.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanelUploading
            // 
            this.tableLayoutPanelUploading.ColumnCount = 1;
            this.tableLayoutPanelUploading.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelUploading.Controls.Add(this.labelUploading, 0, 0);
            this.tableLayoutPanelUploading.Controls.Add(this.progressBarProgress, 0, 1);
            this.tableLayoutPanelUploading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelUploading.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelUploading.Name = "tableLayoutPanelUploading";
            this.tableLayoutPanelUploading.RowCount = 2;
            this.tableLayoutPanelUploading.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelUploading.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelUploading.Size = new System.Drawing.Size(602, 429);
            this.tableLayoutPanelUploading.TabIndex = 6;
            // 
            // labelUploading
            // 
            this.labelUploading.AutoSize = true;
            this.labelUploading.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelUploading.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelUploading.Location = new System.Drawing.Point(3, 180);
            this.labelUploading.Margin = new System.Windows.Forms.Padding(3, 0, 3, 10);
            this.labelUploading.Name = "labelUploading";
            this.labelUploading.Size = new System.Drawing.Size(596, 24);
            this.labelUploading.TabIndex = 2;
            this.labelUploading.Text = "Analyzing...";
            this.labelUploading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBarProgress
            // 
            this.progressBarProgress.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.progressBarProgress.Location = new System.Drawing.Point(101, 217);
            this.progressBarProgress.Margin = new System.Windows.Forms.Padding(30, 3, 30, 3);
            this.progressBarProgress.Maximum = 10;
            this.progressBarProgress.MaximumSize = new System.Drawing.Size(400, 23);
            this.progressBarProgress.MinimumSize = new System.Drawing.Size(0, 23);
            this.progressBarProgress.Name = "progressBarProgress";
            this.progressBarProgress.Size = new System.Drawing.Size(400, 23);
            this.progressBarProgress.Step = 1;
            this.progressBarProgress.TabIndex = 3;
            // 
            // tableLayoutPanelError
            // 
            this.tableLayoutPanelError.ColumnCount = 1;
            this.tableLayoutPanelError.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelError.Controls.Add(this.labelScriptErrorTitle, 0, 0);
            this.tableLayoutPanelError.Controls.Add(this.richTextBoxErrors, 0, 1);
            this.tableLayoutPanelError.Controls.Add(this.buttonSaveError, 0, 2);
            this.tableLayoutPanelError.Location = new System.Drawing.Point(14, 3);
            this.tableLayoutPanelError.Name = "tableLayoutPanelError";
            this.tableLayoutPanelError.RowCount = 3;
            this.tableLayoutPanelError.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanelError.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelError.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelError.Size = new System.Drawing.Size(366, 343);
            this.tableLayoutPanelError.TabIndex = 7;
            this.tableLayoutPanelError.Visible = false;
            // 
            // labelScriptErrorTitle
            // 
            this.labelScriptErrorTitle.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.labelScriptErrorTitle.AutoSize = true;
            this.labelScriptErrorTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelScriptErrorTitle.Location = new System.Drawing.Point(18, 5);
            this.labelScriptErrorTitle.Name = "labelScriptErrorTitle";
            this.labelScriptErrorTitle.Size = new System.Drawing.Size(329, 20);
            this.labelScriptErrorTitle.TabIndex = 0;
            this.labelScriptErrorTitle.Text = "An Error occurred during Pipet Script Analysis";
            // 
            // richTextBoxErrors
            // 
            this.richTextBoxErrors.BackColor = System.Drawing.SystemColors.Control;
            this.richTextBoxErrors.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.richTextBoxErrors.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBoxErrors.Enabled = false;
            this.richTextBoxErrors.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBoxErrors.ForeColor = System.Drawing.Color.Red;
            this.richTextBoxErrors.Location = new System.Drawing.Point(30, 60);
            this.richTextBoxErrors.Margin = new System.Windows.Forms.Padding(30);
            this.richTextBoxErrors.Name = "richTextBoxErrors";
            this.richTextBoxErrors.ReadOnly = true;
            this.richTextBoxErrors.Size = new System.Drawing.Size(306, 203);
            this.richTextBoxErrors.TabIndex = 1;
            this.richTextBoxErrors.Text = "";
            // 
            // buttonSaveError
            // 
            this.buttonSaveError.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.buttonSaveError.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Export;
            this.buttonSaveError.Location = new System.Drawing.Point(145, 301);
            this.buttonSaveError.Name = "buttonSaveError";
            this.buttonSaveError.Size = new System.Drawing.Size(75, 33);
            this.buttonSaveError.TabIndex = 2;
            this.toolTip1.SetToolTip(this.buttonSaveError, "Save diagnostic information to a file");
            this.buttonSaveError.UseVisualStyleBackColor = true;
            this.buttonSaveError.Click += new System.EventHandler(this.OnButtonSaveErrorClick);
            // 
            // ProtocolAnalysisView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.tableLayoutPanelUploading);
            this.Controls.Add(this.tableLayoutPanelError);
            this.Name = "ProtocolAnalysisView";
            this.Size = new System.Drawing.Size(602, 429);
            this.tableLayoutPanelUploading.ResumeLayout(false);
            this.tableLayoutPanelUploading.PerformLayout();
            this.tableLayoutPanelError.ResumeLayout(false);
            this.tableLayoutPanelError.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelUploading;
        private System.Windows.Forms.Label labelUploading;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelError;
        private System.Windows.Forms.Label labelScriptErrorTitle;
        private System.Windows.Forms.RichTextBox richTextBoxErrors;
        private System.Windows.Forms.Button buttonSaveError;
        private System.Windows.Forms.ProgressBar progressBarProgress;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
