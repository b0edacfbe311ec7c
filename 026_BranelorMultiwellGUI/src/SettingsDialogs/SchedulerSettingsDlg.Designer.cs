namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    partial class SchedulerSettingsDlg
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
            this.dataGridViewScheduler = new System.Windows.Forms.DataGridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonCopyCell = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonCopyRow = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonUndo = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonRedo = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewScheduler)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridViewScheduler
            // 
            this.dataGridViewScheduler.AllowUserToAddRows = false;
            this.dataGridViewScheduler.AllowUserToDeleteRows = false;
            this.dataGridViewScheduler.AllowUserToResizeRows = false;
            this.dataGridViewScheduler.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewScheduler.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridViewScheduler.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridViewScheduler.Location = new System.Drawing.Point(0, 31);
            this.dataGridViewScheduler.MultiSelect = false;
            this.dataGridViewScheduler.Name = "dataGridViewScheduler";
            this.dataGridViewScheduler.RowHeadersVisible = false;
            this.dataGridViewScheduler.Size = new System.Drawing.Size(1147, 334);
            this.dataGridViewScheduler.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonCopyCell,
            this.toolStripButtonCopyRow,
            this.toolStripSeparator1,
            this.toolStripButtonUndo,
            this.toolStripButtonRedo});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1147, 31);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStripScheduler";
            // 
            // toolStripButtonCopyCell
            // 
            this.toolStripButtonCopyCell.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonCopyCell.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_copy_cell_to_column;
            this.toolStripButtonCopyCell.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonCopyCell.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCopyCell.Name = "toolStripButtonCopyCell";
            this.toolStripButtonCopyCell.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonCopyCell.Text = "Copy Cell to All Rows";
            this.toolStripButtonCopyCell.Click += new System.EventHandler(this.OnToolStripButtonCopyCellClick);
            // 
            // toolStripButtonCopyRow
            // 
            this.toolStripButtonCopyRow.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonCopyRow.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_copy_row_to_table;
            this.toolStripButtonCopyRow.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonCopyRow.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonCopyRow.Name = "toolStripButtonCopyRow";
            this.toolStripButtonCopyRow.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonCopyRow.Text = "Copy Row to All Rows";
            this.toolStripButtonCopyRow.Click += new System.EventHandler(this.OnToolStripButtonCopyRowClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
            // 
            // toolStripButtonUndo
            // 
            this.toolStripButtonUndo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonUndo.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_undo;
            this.toolStripButtonUndo.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonUndo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonUndo.Name = "toolStripButtonUndo";
            this.toolStripButtonUndo.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonUndo.Text = "Undo";
            this.toolStripButtonUndo.Click += new System.EventHandler(this.OnToolStripButtonUndoClick);
            // 
            // toolStripButtonRedo
            // 
            this.toolStripButtonRedo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonRedo.Image = global::Branelor.Multiwell.GUI.Properties.Resources.Multiwell_redo;
            this.toolStripButtonRedo.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonRedo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonRedo.Name = "toolStripButtonRedo";
            this.toolStripButtonRedo.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonRedo.Text = "Redo";
            this.toolStripButtonRedo.Click += new System.EventHandler(this.OnToolStripButtonRedoClick);
            // 
            // SchedulerSettingsDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridViewScheduler);
            this.Controls.Add(this.toolStrip1);
            this.Name = "SchedulerSettingsDlg";
            this.Size = new System.Drawing.Size(1147, 365);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewScheduler)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.DataGridView dataGridViewScheduler;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripButtonCopyCell;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonUndo;
        private System.Windows.Forms.ToolStripButton toolStripButtonRedo;
        private System.Windows.Forms.ToolStripButton toolStripButtonCopyRow;
    }
}
