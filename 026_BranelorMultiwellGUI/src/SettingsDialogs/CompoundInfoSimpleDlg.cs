/*
 * Builds a small fixed-size dialog in code: a label, an ID text box, and OK and Cancel buttons in
 * a right-to-left flow panel. Derived dialogs use the protected text box and panel to add buttons
 * and fill in the ID. OK trims the text and rejects an empty ID or one already in existingIDs. A
 * rejected ID shows a message and leaves the dialog open. The caller must set Compound before OK,
 * because OK writes the ID into it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Asks for the ID of a new compound. OK accepts only a non-empty ID that no other compound of
    /// the experiment has, and writes it to Compound.
    /// </summary>
    public class CompoundInfoSimpleDlg : Form
    {
        /// <summary>
        /// Checked with List.Contains, which uses the default string comparison, so the check is
        /// case-sensitive.
        /// </summary>
        private readonly List<string> existingIDs;
        protected readonly ExperimentAlias aliases;
        protected readonly TextBox textBoxCompoundID;
        protected readonly FlowLayoutPanel panelButtons;

        public CompoundInfoSimpleDlg(string compoundID, List<string> existingIDs, ExperimentAlias aliases)
        {
            this.existingIDs = existingIDs;
            this.aliases = aliases;

            Text = "New " + aliases.Compound;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(360, 90);

            var label = new Label { Text = aliases.Compound + " ID:", AutoSize = true, Location = new System.Drawing.Point(12, 15) };
            textBoxCompoundID = new TextBox { Text = compoundID, Location = new System.Drawing.Point(110, 12), Width = 238 };
            var buttonOK = new Button { Text = "OK", Width = 80 };
            var buttonCancel = new Button { Text = "Cancel", Width = 80, DialogResult = DialogResult.Cancel };
            buttonOK.Click += OnButtonOKClick;
            // Right-to-left flow places Cancel, added first, at the right edge, and OK to its
            // left. Buttons added later by derived dialogs go further left.
            panelButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            panelButtons.Controls.Add(buttonCancel);
            panelButtons.Controls.Add(buttonOK);
            Controls.Add(label);
            Controls.Add(textBoxCompoundID);
            Controls.Add(panelButtons);
            // Enter runs the OK check. Escape closes with Cancel through the button's
            // DialogResult.
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
        }

        public Compound Compound { get; set; }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            // For example, "  A1 " becomes "A1" and is compared in that form.
            string id = textBoxCompoundID.Text.Trim();
            if (id.Length == 0 || existingIDs.Contains(id))
            {
                MessageBox.Show("Please enter a " + aliases.Compound + " ID that has not been defined yet.", "Invalid " + aliases.Compound + " ID");
                return;
            }
            Compound.CompoundID = id;
            // Setting DialogResult on a modal form closes it.
            DialogResult = DialogResult.OK;
        }
    }
}
