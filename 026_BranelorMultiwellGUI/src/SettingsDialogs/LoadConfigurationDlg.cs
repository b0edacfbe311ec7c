/*
 * Asks which parts of a saved configuration to load, with one check box per part. Each part name
 * is both a check box key and the name of a bool property of LoadConfiguration, read and written
 * by reflection. Initialize copies the given flags into a new Config and ticks the boxes to match.
 * OK writes the boxes back into Config; Cancel leaves Config as Initialize made it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.Multiwell.Settings;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    /// <summary>
    /// Asks which parts of a settings file to load: one check box per part. The stimulator box is
    /// shown only when the experiment stimulates. OK writes the boxes into Config; Cancel leaves
    /// it as it was given.
    /// </summary>
    public class LoadConfigurationDlg : Form
    {
        /// <summary>
        /// Every entry must equal the name of a bool property of LoadConfiguration, because
        /// GetProperty looks it up by this string.
        /// </summary>
        private static readonly string[] parts =
            { "LabBook", "Experiment", "Analyzer", "DataSource", "Stimulator", "Recorder", "Report", "Displays", "RawData", "LiquidHandling" };

        private readonly Dictionary<string, CheckBox> checkBoxes = new Dictionary<string, CheckBox>();

        public LoadConfiguration Config { get; private set; } = new LoadConfiguration();

        public LoadConfigurationDlg(bool showStimulator)
        {
            StartPosition = FormStartPosition.CenterParent;
            Text = "Load Configuration";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new System.Drawing.Size(260, 330);

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            foreach (string part in parts)
            {
                // The pattern puts a space before each capital that does not start a word, for
                // example "LiquidHandling" becomes "Liquid Handling".
                var checkBox = new CheckBox { Text = System.Text.RegularExpressions.Regex.Replace(part, "(\\B[A-Z])", " $1"), AutoSize = true };
                // A hidden Stimulator box is still set by Initialize and read on OK, so its flag
                // passes through unchanged.
                checkBox.Visible = part != "Stimulator" || showStimulator;
                checkBoxes.Add(part, checkBox);
                panel.Controls.Add(checkBox);
            }
            SettingsDlgButtons.AddOkCancel(this, OnButtonOKClick);
            Controls.Add(panel);
            panel.BringToFront();
        }

        public void Initialize(LoadConfiguration config)
        {
            // OK writes into this new object, not into the one passed in.
            Config = new LoadConfiguration();
            Config.Copy(config);
            foreach (string part in parts)
            {
                checkBoxes[part].Checked = (bool)typeof(LoadConfiguration).GetProperty(part).GetValue(Config);
            }
        }

        private void OnButtonOKClick(object sender, EventArgs e)
        {
            foreach (string part in parts)
            {
                typeof(LoadConfiguration).GetProperty(part).SetValue(Config, checkBoxes[part].Checked);
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
