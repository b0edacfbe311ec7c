/*
 * Each button carries its enSelection value in Tag, and one shared click handler reads it back
 * into Selection and closes the form. Closing the form in any other way leaves Selection at
 * Discard.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.MultiwellScreen.Dialogs
{
    /// <summary>
    /// Asked before the default configuration replaces settings the user has changed: keep the
    /// current settings as the default (Ignore), save them to a file first (Save) or drop them
    /// (Discard, also when the dialog is closed).
    /// </summary>
    public class ModifiedSettingsDlg : Form
    {
        public enum enSelection
        {
            /// <summary>
            /// Listed first, so it is also the enum's default value.
            /// </summary>
            Discard,
            Ignore,
            Save
        }

        private Label labelMessage;
        private Button buttonIgnore;
        private Button buttonSave;
        private Button buttonDiscard;

        public enSelection Selection { get; private set; } = enSelection.Discard;

        public ModifiedSettingsDlg()
        {
            InitializeComponent();
        }

        private void OnButtonClick(object sender, EventArgs e)
        {
            // Every button wired to this handler must have an enSelection in Tag, or the unboxing
            // cast throws.
            Selection = (enSelection)((Button)sender).Tag;
            Close();
        }

        private void InitializeComponent()
        {
            labelMessage = new Label();
            buttonIgnore = new Button();
            buttonSave = new Button();
            buttonDiscard = new Button();
            SuspendLayout();
            // 
            // labelMessage
            // 
            labelMessage.Location = new Point(12, 12);
            labelMessage.Name = "labelMessage";
            labelMessage.Size = new Size(396, 45);
            labelMessage.Text = "The current settings have been modified and differ from the default configuration.\n\n"
                              + "What should happen to the modified settings?";
            // 
            // buttonIgnore
            // 
            buttonIgnore.Location = new Point(12, 65);
            buttonIgnore.Name = "buttonIgnore";
            buttonIgnore.Size = new Size(125, 28);
            buttonIgnore.Tag = enSelection.Ignore;
            buttonIgnore.Text = "Keep as Default";
            buttonIgnore.Click += OnButtonClick;
            // 
            // buttonSave
            // 
            buttonSave.Location = new Point(147, 65);
            buttonSave.Name = "buttonSave";
            buttonSave.Size = new Size(125, 28);
            buttonSave.Tag = enSelection.Save;
            buttonSave.Text = "Save to File...";
            buttonSave.Click += OnButtonClick;
            // 
            // buttonDiscard
            // 
            buttonDiscard.Location = new Point(283, 65);
            buttonDiscard.Name = "buttonDiscard";
            buttonDiscard.Size = new Size(125, 28);
            buttonDiscard.Tag = enSelection.Discard;
            buttonDiscard.Text = "Discard";
            buttonDiscard.Click += OnButtonClick;
            // 
            // ModifiedSettingsDlg
            // 
            CancelButton = buttonDiscard;
            ClientSize = new Size(420, 105);
            Controls.Add(labelMessage);
            Controls.Add(buttonIgnore);
            Controls.Add(buttonSave);
            Controls.Add(buttonDiscard);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ModifiedSettingsDlg";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Modified Settings";
            ResumeLayout(false);
        }
    }
}
