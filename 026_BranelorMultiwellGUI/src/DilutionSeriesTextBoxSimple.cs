/*
 * Edits a labelled series of recording phases that always begins with the control phase. A
 * committed series is drawn as a bitmap strip that covers the text row. Clicking the strip hides
 * it and returns focus to the text box. Text is committed on Return, Tab or leaving the box;
 * Generate and Clear build a series directly. Every accepted series passes through
 * `SetDilutionSeries`, which redraws the strip and raises `EvtDilutionSeries`.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI
{
	public class DilutionSeriesTextBoxSimple : UserControl, IDilutionSeriesTextBox, IDisposable
	{
		/// <summary>
		/// Owned strip images for the idle and mouse-over states; each is disposed before being
		/// replaced.
		/// </summary>
		Bitmap normalBitmap;
		Bitmap highlightBitmap;

		public Control Control { get { return this; } }

		public event EventHandler<DilutionSeriesTextBox.DilutionSeriesEventArgs> EvtDilutionSeries;

		/// <summary>
		/// The cumulative flag from the last `SetDilutionSeries` call; internal edits reuse it when
		/// redrawing.
		/// </summary>
		bool cumulativeSeries = true;
		DilutionSeries.enSeriesType seriesType = DilutionSeries.enSeriesType.Labelled;

		public DilutionSeriesTextBoxSimple()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The text box is made read-only rather than disabled, so its content stays readable.
		/// </summary>
		public void EnableControls(bool enable)
		{
			textBoxDilutionSeries.ReadOnly = !enable;
			pictureBoxSeriesStrip.Enabled = enable;
			buttonAuto.Enabled = enable;
			buttonClear.Enabled = enable;
		}

		public void SetDilutionSeries(DilutionSeries series, bool cumulative)
		{
			cumulativeSeries = cumulative;
			textBoxDilutionSeries.Text = series.ToString(true);
			normalBitmap?.Dispose();
			highlightBitmap?.Dispose();
			normalBitmap = DilutionSeriesStripCreator.CreateStrip(series, cumulativeSeries);
			highlightBitmap = DilutionSeriesStripCreator.CreateStripHighlight(series, cumulativeSeries);
			// Stretches a strip wider than the box, e.g. 800 px into 657 px, and draws narrower
			// ones unscaled.
			pictureBoxSeriesStrip.SizeMode = normalBitmap.Width > pictureBoxSeriesStrip.Width ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Normal;
			pictureBoxSeriesStrip.Image = normalBitmap;
			string toolTipText = "Click to modify the Recording Phases\n\n";
			toolTipText += series;
			toolTip.SetToolTip(pictureBoxSeriesStrip, toolTipText);
			SignalDilutionSeries();
			// The strip was added to the panel before the text table, so it sits in front and
			// hides the text box.
			ShowSeriesStrip();
		}

		void OnTextBoxDilutionSeriesTextChanged(object sender, EventArgs e)
		{
			textBoxDilutionSeries.BackColor = Color.White;
		}

		void ShowInvalidSeriesString(TextBox textBox)
		{
			textBox.BackColor = Color.Red;
			string msg = "Please only use the terms \"" + DilutionSeries.ControlLabel + "\" for the control phase and \"" + DilutionSeries.WashOutLabel + "\" for the wash out phase.";
			msg += "\nPhases must be separated by commas and double entries are not allowed.";
			toolTipBalloon.Show(msg, textBox, textBox.Width - 30, -140, 5000);
		}

		void SignalDilutionSeries()
		{
			// No event is raised when there are no subscribers or when the text fails `Check`.
			var evt = EvtDilutionSeries;
			string series = GetTextBoxTextAsSeries();
			if (evt != null && DilutionSeries.Check(series, seriesType))
			{
				var info = new DilutionSeries(series, seriesType);
				evt?.Invoke(this, new DilutionSeriesTextBox.DilutionSeriesEventArgs(info));
			}
		}

		string GetTextBoxTextAsSeries()
		{
			if (textBoxDilutionSeries.Text.Trim().Length > 0)
			{
				// Text "A, B" becomes `ControlLabel` + ", A, B", matching the fixed label shown
				// beside the box.
				return (DilutionSeries.ControlLabel + ", " + textBoxDilutionSeries.Text);
			}
			else
			{
				return (DilutionSeries.ControlLabel);
			}
		}

		void OnTextBoxDilutionSeriesKeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Tab)
			{
				HandleDilutionSeriesInputString();
			}
		}

		void OnTextBoxDilutionSeriesLeave(object sender, EventArgs e)
		{
			bool leaveByButonClick = false;
			bool leaveOnMouseClick = false;

			if (Enum.GetValues(typeof(MouseButtons)).Length > 0)
			{
				leaveOnMouseClick = true;
			}

			if (leaveOnMouseClick && leaveByButonClick)
			{
				return;
			}

			// Leaving the box commits the text the same way Return or Tab does.
			HandleDilutionSeriesInputString();
		}

		void HandleDilutionSeriesInputString()
		{
			string series = GetTextBoxTextAsSeries();
			// When valid, the text is parsed and applied, so the strip is redrawn and shown again.
			// When invalid, the box turns red, the strip stays hidden and focus is not held.
			if (DilutionSeries.Check(series, seriesType))
			{
				var info = new DilutionSeries(series, seriesType);
				SetDilutionSeries(info, cumulativeSeries);
				SignalDilutionSeries();
			}
			else
			{
				ShowInvalidSeriesString(textBoxDilutionSeries);
			}
		}

		void OnPictureBoxSeriesStripClick(object sender, EventArgs e)
		{
			HideSeriesStrip();
		}

		void ShowSeriesStrip()
		{
			pictureBoxSeriesStrip.Visible = true;
		}

		void HideSeriesStrip()
		{
			pictureBoxSeriesStrip.Visible = false;
			// Moves focus into the now-visible text box so the user can type at once.
			textBoxDilutionSeries.Select();
		}

		public void SetFocusToTextBox()
		{
			HideSeriesStrip();
		}

		void OnButtonAutoClick(object sender, EventArgs e)
		{
			// The `using` block disposes the dialog after it closes, whatever result it returns.
			using (var dlg = new DilutionSeriesAutoDlg())
			{
				dlg.Text = "Generate Recording Phases";
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					string series = DilutionSeries.ControlLabel;
					// BaseName "Phase" with 3 repetitions gives `ControlLabel` + ", Phase 1, Phase
					// 2, Phase 3". Zero repetitions leave only the control phase.
					for (int i = 0; i < dlg.Repetitions; i++)
					{
						series += ", " + dlg.BaseName + " " + (i + 1);
					}
					var info = new DilutionSeries(series, DilutionSeries.enSeriesType.Labelled);
					SetDilutionSeries(info, cumulativeSeries);
					SignalDilutionSeries();
				}
			}
		}

		void OnButtonClearClick(object sender, EventArgs e)
		{
			// Resets to a series holding only the control phase.
			var series = new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Labelled);
			SetDilutionSeries(series, cumulativeSeries);
			SignalDilutionSeries();
		}

		void OnPictureBoxSeriesStripMouseEnter(object sender, EventArgs e)
		{
			// Both bitmaps are null until the first `SetDilutionSeries` call, so hovering before
			// then leaves the image unchanged.
			if (highlightBitmap != null)
			{
				pictureBoxSeriesStrip.Image = highlightBitmap;
			}
		}

		void OnPictureBoxSeriesStripMouseLeave(object sender, EventArgs e)
		{
			if (normalBitmap != null)
			{
				pictureBoxSeriesStrip.Image = normalBitmap;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.panelLower = new System.Windows.Forms.Panel();
			this.buttonClear = new System.Windows.Forms.Button();
			this.buttonAuto = new System.Windows.Forms.Button();
			this.panelUpper = new System.Windows.Forms.Panel();
			this.pictureBoxSeriesStrip = new System.Windows.Forms.PictureBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.labelControl = new System.Windows.Forms.Label();
			this.textBoxDilutionSeries = new System.Windows.Forms.TextBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.toolTipBalloon = new System.Windows.Forms.ToolTip(this.components);
			this.tableLayoutPanel2.SuspendLayout();
			this.panelLower.SuspendLayout();
			this.panelUpper.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSeriesStrip)).BeginInit();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.ColumnCount = 1;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.Controls.Add(this.panelLower, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.panelUpper, 0, 0);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 2;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(663, 87);
			this.tableLayoutPanel2.TabIndex = 33;
			// 
			// panelLower
			// 
			this.panelLower.Controls.Add(this.buttonClear);
			this.panelLower.Controls.Add(this.buttonAuto);
			this.panelLower.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelLower.Location = new System.Drawing.Point(3, 35);
			this.panelLower.Name = "panelLower";
			this.panelLower.Size = new System.Drawing.Size(657, 49);
			this.panelLower.TabIndex = 0;
			// 
			// buttonClear
			// 
			this.buttonClear.Location = new System.Drawing.Point(6, 3);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(110, 33);
			this.buttonClear.TabIndex = 32;
			this.buttonClear.Text = "Clear";
			this.buttonClear.UseVisualStyleBackColor = true;
			this.buttonClear.Click += new System.EventHandler(this.OnButtonClearClick);
			// 
			// buttonAuto
			// 
			this.buttonAuto.Location = new System.Drawing.Point(133, 3);
			this.buttonAuto.Name = "buttonAuto";
			this.buttonAuto.Size = new System.Drawing.Size(110, 33);
			this.buttonAuto.TabIndex = 31;
			this.buttonAuto.Text = "Generate";
			this.buttonAuto.UseVisualStyleBackColor = true;
			this.buttonAuto.Click += new System.EventHandler(this.OnButtonAutoClick);
			// 
			// panelUpper
			// 
			this.panelUpper.Controls.Add(this.pictureBoxSeriesStrip);
			this.panelUpper.Controls.Add(this.tableLayoutPanel1);
			this.panelUpper.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelUpper.Location = new System.Drawing.Point(3, 3);
			this.panelUpper.Name = "panelUpper";
			this.panelUpper.Size = new System.Drawing.Size(657, 26);
			this.panelUpper.TabIndex = 1;
			// 
			// pictureBoxSeriesStrip
			// 
			this.pictureBoxSeriesStrip.Dock = System.Windows.Forms.DockStyle.Top;
			this.pictureBoxSeriesStrip.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxSeriesStrip.Name = "pictureBoxSeriesStrip";
			this.pictureBoxSeriesStrip.Size = new System.Drawing.Size(657, 26);
			this.pictureBoxSeriesStrip.TabIndex = 26;
			this.pictureBoxSeriesStrip.TabStop = false;
			this.pictureBoxSeriesStrip.Click += new System.EventHandler(this.OnPictureBoxSeriesStripClick);
			this.pictureBoxSeriesStrip.MouseEnter += new System.EventHandler(this.OnPictureBoxSeriesStripMouseEnter);
			this.pictureBoxSeriesStrip.MouseLeave += new System.EventHandler(this.OnPictureBoxSeriesStripMouseLeave);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.labelControl, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.textBoxDilutionSeries, 1, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(657, 26);
			this.tableLayoutPanel1.TabIndex = 31;
			// 
			// labelControl
			// 
			this.labelControl.AutoSize = true;
			this.labelControl.Location = new System.Drawing.Point(3, 0);
			this.labelControl.Name = "labelControl";
			this.labelControl.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
			this.labelControl.Size = new System.Drawing.Size(43, 18);
			this.labelControl.TabIndex = 27;
			this.labelControl.Text = "Control,";
			// 
			// textBoxDilutionSeries
			// 
			this.textBoxDilutionSeries.Location = new System.Drawing.Point(53, 3);
			this.textBoxDilutionSeries.Name = "textBoxDilutionSeries";
			this.textBoxDilutionSeries.Size = new System.Drawing.Size(485, 20);
			this.textBoxDilutionSeries.TabIndex = 17;
			this.textBoxDilutionSeries.TextChanged += new System.EventHandler(this.OnTextBoxDilutionSeriesTextChanged);
			this.textBoxDilutionSeries.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnTextBoxDilutionSeriesKeyUp);
			this.textBoxDilutionSeries.Leave += new System.EventHandler(this.OnTextBoxDilutionSeriesLeave);
			// 
			// toolTipBalloon
			// 
			this.toolTipBalloon.IsBalloon = true;
			this.toolTipBalloon.ToolTipTitle = "Invalid Input!";
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel2);
			this.Name = "DilutionSeriesTextBoxSimple";
			this.Size = new System.Drawing.Size(663, 87);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.panelLower.ResumeLayout(false);
			this.panelUpper.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxSeriesStrip)).EndInit();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private IContainer components;
		private TableLayoutPanel tableLayoutPanel2;
		private Panel panelLower;
		private Button buttonClear;
		private Button buttonAuto;
		private Panel panelUpper;
		private PictureBox pictureBoxSeriesStrip;
		private TableLayoutPanel tableLayoutPanel1;
		private Label labelControl;
		private TextBox textBoxDilutionSeries;
		private ToolTip toolTip;
		private ToolTip toolTipBalloon;
	}
}
