/*
 * Lets the user edit a numeric dose series as comma-separated text, or fill it from a 1:10 or 1:3
 * preset. One `Series` instance is created in the constructor and is never replaced; presets,
 * `SetSeries` and validated typing all copy into it. Every change raises
 * `EvtDilutionSeriesChanged` with that same instance. Text is checked on `Validating`. Invalid
 * input turns the box red, shows a balloon hint and cancels validation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI
{
	public class DilutionSeriesTextBoxControl : UserControl
	{
		public DilutionSeriesTextBoxControl()
		{
			// Starts as a series holding only the control entry.
			Series = new DilutionSeries(DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Numeric);
			InitializeComponent();
		}

		public class DilutionSeriesEventArgs : EventArgs
		{
			public DilutionSeries Series { get; }

			public DilutionSeriesEventArgs(DilutionSeries series)
			{
				Series = series;
			}
		}

		public event EventHandler<DilutionSeriesEventArgs> EvtDilutionSeriesChanged;
		/// <summary>
		/// Subscribers get this same object in the event args, so they see later changes made
		/// through `Copy`.
		/// </summary>
		public DilutionSeries Series { get; }

		void OnButtonSeries1To10Click(object sender, EventArgs e)
		{
			Series.Copy(ExperimentSettings.GetDilutionSeriesDefault1To10(false));
			UpdateDilutionSeries();
		}

		void OnButtonSeries1To3Click(object sender, EventArgs e)
		{
			Series.Copy(ExperimentSettings.GetDilutionSeriesDefault1To3(false));
			UpdateDilutionSeries();
		}

		void OnTextBoxSeriesTextChanged(object sender, EventArgs e)
		{
			// Clears the red error colour as soon as the user edits the text again.
			textBoxSeries.BackColor = Color.White;
		}

		void OnTextBoxSeriesValidating(object sender, CancelEventArgs e)
		{
			bool leaveByButonClick = false;
			bool leaveOnMouseClick = false;

			// Bounds are relative to the parent, so the cursor is mapped into parent coordinates.
			// When the pointer is over a preset button, validation returns early and raises no
			// event, so focus is not held and the button click can replace the text.
			if (buttonSeries1To3.Bounds.Contains(buttonSeries1To3.Parent.PointToClient(MousePosition))
					|| buttonSeries1To10.Bounds.Contains(buttonSeries1To10.Parent
					.PointToClient(MousePosition)))
			{
				leaveByButonClick = true;
			}
			if (Enum.GetValues(typeof(MouseButtons)).Length > 0)
			{
				leaveOnMouseClick = true;
			}

			if (leaveOnMouseClick && leaveByButonClick)
			{
				return;
			}

			// Text "1, 10" becomes `ControlLabel` + ", 1, 10"; empty text yields `ControlLabel`
			// alone.
			string series = GetTextBoxTextAsSeries();
			bool valid = DilutionSeries.Check(series, DilutionSeries.enSeriesType.Numeric);
			if (valid)
			{
				Series.Copy(new DilutionSeries(series, DilutionSeries.enSeriesType.Numeric));
				EvtDilutionSeriesChanged?.Invoke(this, new DilutionSeriesEventArgs(Series));
			}
			else
			{
				ShowInvalidSeriesString(textBoxSeries);
				// Cancelling keeps focus in the text box until the series is corrected.
				e.Cancel = true;
			}
		}

		void UpdateDilutionSeries()
		{
			// Assigning `Text` also fires `TextChanged`, which resets the background colour.
			textBoxSeries.Text = Series.ToString(true);
			EvtDilutionSeriesChanged?.Invoke(this, new DilutionSeriesEventArgs(Series));
		}

		void ShowInvalidSeriesString(TextBox textBox)
		{
			textBox.BackColor = Color.Red;
			string msg = "Doses must be separated by commas and entered in increasing order.";
			msg += "\nDouble entries are not allowed.";
			// Places the balloon 30 px left of the box's right edge and 80 px above it, for 5000
			// ms.
			toolTipBalloon.Show(msg, textBox, textBox.Width - 30, -80, 5000);
		}

		string GetTextBoxTextAsSeries()
		{
			if (textBoxSeries.Text.Trim().Length > 0)
			{
				return (DilutionSeries.ControlLabel + ", " + textBoxSeries.Text);
			}
			else
			{
				return (DilutionSeries.ControlLabel);
			}
		}

		public void SetSeries(DilutionSeries series)
		{
			Series.Copy(series);
			UpdateDilutionSeries();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Keeps the text box 50 px narrower than the control.
			textBoxSeries.Width = Width - 50;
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
			components = new Container();
			buttonSeries1To3 = new Button();
			buttonSeries1To10 = new Button();
			textBoxSeries = new TextBox();
			toolTipBalloon = new ToolTip(components);
			SuspendLayout();
			// 
			// buttonSeries1To3
			// 
			buttonSeries1To3.Location = new Point(87, 26);
			buttonSeries1To3.Name = "buttonSeries1To3";
			buttonSeries1To3.Size = new Size(75, 23);
			buttonSeries1To3.TabIndex = 35;
			buttonSeries1To3.Text = "1:3";
			buttonSeries1To3.UseVisualStyleBackColor = true;
			buttonSeries1To3.Click += OnButtonSeries1To3Click;
			// 
			// buttonSeries1To10
			// 
			buttonSeries1To10.Location = new Point(0, 26);
			buttonSeries1To10.Name = "buttonSeries1To10";
			buttonSeries1To10.Size = new Size(75, 23);
			buttonSeries1To10.TabIndex = 34;
			buttonSeries1To10.Text = "1:10";
			buttonSeries1To10.UseVisualStyleBackColor = true;
			buttonSeries1To10.Click += OnButtonSeries1To10Click;
			// 
			// textBoxSeries
			// 
			textBoxSeries.Location = new Point(0, 0);
			textBoxSeries.Name = "textBoxSeries";
			textBoxSeries.Size = new Size(401, 20);
			textBoxSeries.TabIndex = 33;
			textBoxSeries.TextChanged += OnTextBoxSeriesTextChanged;
			textBoxSeries.Validating += OnTextBoxSeriesValidating;
			// 
			// toolTipBalloon
			// 
			toolTipBalloon.IsBalloon = true;
			toolTipBalloon.ToolTipTitle = "Invalid Input!";
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			BackColor = Color.Transparent;
			Controls.Add(buttonSeries1To3);
			Controls.Add(buttonSeries1To10);
			Controls.Add(textBoxSeries);
			Margin = new Padding(0);
			Name = "DilutionSeriesTextBoxControl";
			Size = new Size(402, 53);
			ResumeLayout(false);
			PerformLayout();
		}

		#endregion

		IContainer components;
		Button buttonSeries1To3;
		Button buttonSeries1To10;
		TextBox textBoxSeries;
		ToolTip toolTipBalloon;
	}
}
