using System;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// The OK/Cancel row at the bottom of the settings windows that host a settings panel.
    /// </summary>
    internal static class SettingsDlgButtons
    {
        /// <summary>
        /// Docks the row at the bottom of the form and returns the OK button. Cancel closes the
        /// form with DialogResult.Cancel; OK runs the given handler. The row is the OK button's Parent.
        /// </summary>
        public static Button AddOkCancel(Form form, EventHandler onOk, string okText = "OK", string cancelText = "Cancel")
        {
            var panel = new Panel { Dock = DockStyle.Bottom, Width = form.ClientSize.Width, Height = 40 };
            var buttonOK = new Button { Text = okText, Size = new System.Drawing.Size(93, 30), UseVisualStyleBackColor = true };
            var buttonCancel = new Button { Text = cancelText, Size = buttonOK.Size, DialogResult = DialogResult.Cancel, UseVisualStyleBackColor = true };
            buttonCancel.Location = new System.Drawing.Point(form.ClientSize.Width - buttonCancel.Width - 6, 5);
            buttonOK.Location = new System.Drawing.Point(buttonCancel.Left - buttonOK.Width - 6, 5);
            buttonOK.Anchor = buttonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            buttonOK.Click += onOk;
            buttonCancel.Click += (s, e) => form.Close();
            panel.Controls.Add(buttonOK);
            panel.Controls.Add(buttonCancel);
            form.Controls.Add(panel);
            form.CancelButton = buttonCancel;
            return buttonOK;
        }
    }
}
