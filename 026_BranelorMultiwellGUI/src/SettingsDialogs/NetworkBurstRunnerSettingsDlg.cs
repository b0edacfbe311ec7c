/*
 * Hosts the network burst detector settings and passes edits between its controls and a
 * NetworkBurstRunnerSettingsViewModel. The view model raises EvtPopulate, and when the event names
 * the network burst detector, the current values and channel limit are written into the controls.
 * Edits flow back through the view model's Process methods. Numeric values go back on ValueChanged
 * or on Enter or Tab, and the spike count mode goes back on each selection change. A numeric field
 * typed into without committing is remembered, and ProcessPendingNumericUpDownChanges pushes its
 * value on demand.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.GUI.ViewModels;
using Branelor.Multiwell.Settings;
using static Branelor.NeuroTools.NetworkBurstDetectorAlgorithm;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class NetworkBurstRunnerSettingsDlg : UserControl, IRunnerSettingsDlg
    {
        /// <summary>
        /// The numeric field that received keystrokes not yet sent to the view model, or null when
        /// nothing is pending.
        /// </summary>
        private NumericUpDown _nudWithUnprocessedKeyPresses;
        private IContainer components;
        private GroupBox groupBoxNetwork;
        private Label labelMinSimultaneous;
        private NumericUpDown nudNBMinSimultaneousChannels;
        private Label labelMinChannelsParticipating;
        private NumericUpDown nudNBMinChannelsParticipating;
        private ToolTip toolTip;
        private ComboBox comboBoxNBSpikeCountMode;
        private Label labelSpikeCountMode;
        public NetworkBurstRunnerSettingsViewModel ViewModel { get; }
        public Control Control => this;
        /// <summary>
        /// Explicit implementation forwarding to Control.Enabled, so disabling through the
        /// interface also disables every child control.
        /// </summary>
        bool IRunnerSettingsDlg.Enabled
        {
            get => Enabled;
            set => Enabled = value;
        }

        public NetworkBurstRunnerSettingsDlg()
        {
            InitializeComponent();

            // Created after InitializeComponent, which sets the designer Values before attaching
            // the handlers, so no handler runs against a null ViewModel.
            ViewModel = new NetworkBurstRunnerSettingsViewModel();
            ViewModel.EvtPopulate += OnPopulate;
        }
        private void OnPopulate(object sender, BaseRunnerSettingsViewModel.PopulateEventArgs e)
        {
            // Populate requests for other instruments are ignored.
            if (e.Instrument == enAnalysisInstrument.NetworkBurstDetector)
            {
                Populate();
            }
        }
        private void Populate()
        {
            nudNBMinChannelsParticipating.WriteUnitValue(ViewModel.GetMinChannelsActive(), string.Empty);
            nudNBMinSimultaneousChannels.WriteUnitValue(ViewModel.GetMinSimultaneousChannels(), string.Empty);
            // When the new Maximum is below the current Value, NumericUpDown lowers Value to it,
            // which raises ValueChanged and reports the clamped number to the view model.
            nudNBMinChannelsParticipating.Maximum = ViewModel.MaxChannels;
            nudNBMinSimultaneousChannels.Maximum = ViewModel.MaxChannels;
            var spikeCountMode = ViewModel.GetSpikeCountMode();
            if (!spikeCountMode.HasValue)
            {
                // Clearing a selection raises SelectedIndexChanged, which reports null back to the
                // view model through GetSpikeCountMode.
                comboBoxNBSpikeCountMode.SelectedIndex = -1;
                return;
            }
            switch (spikeCountMode.Value)
            {
                case enSpikeCountMode.ActiveChannels:
                    comboBoxNBSpikeCountMode.SelectedIndex = comboBoxNBSpikeCountMode.FindStringExact("Participating Bursts");
                    break;
                case enSpikeCountMode.AllInDuration:
                    comboBoxNBSpikeCountMode.SelectedIndex = comboBoxNBSpikeCountMode.FindStringExact("All in Duration");
                    break;
                // Unspecified keeps the current selection, while a value outside the listed
                // members throws.
                default:
                    throw new ArgumentOutOfRangeException();
                case enSpikeCountMode.Unspecified:
                    break;
            }
        }

        private void OnNumericUpDownValueChanged(object sender, EventArgs e)
        {
            ProcessNumericUpDownResult(sender);
        }

        private void OnNumericUpDownKeyPress(object sender, KeyPressEventArgs e)
        {
            // Enter or Tab commits the typed value at once; other keys only mark this field as
            // pending.
            if (e.KeyChar == '\r' || e.KeyChar == '\t')
            {
                ProcessNumericUpDownResult(sender);
            }
            else
            {
                if (sender is NumericUpDown nud)
                {
                    _nudWithUnprocessedKeyPresses = nud;
                }
            }
        }

        private void ProcessNumericUpDownResult(object sender)
        {
            // Clearing the marker first keeps a later flush from sending this field's value a
            // second time.
            if (sender == _nudWithUnprocessedKeyPresses)
            {
                _nudWithUnprocessedKeyPresses = null;
            }
            if (sender is NumericUpDown nud)
            {
                nud.InitializeState();
                if (nud == nudNBMinChannelsParticipating)
                {
                    ViewModel.ProcessMinParticipatingResult((int?)nudNBMinChannelsParticipating.ReadValue(string.Empty));
                }
                else if (nud == nudNBMinSimultaneousChannels)
                {
                    ViewModel.ProcessMinSimultaneousResult((int?)nudNBMinSimultaneousChannels.ReadValue(string.Empty));
                }
            }
        }
        private void OnComboBoxNbSpikeCountModeSelectedIndexChanged(object sender, EventArgs e)
        {
            ViewModel.ProcessSpikeCountModeResult(GetSpikeCountMode());
        }
        private enSpikeCountMode? GetSpikeCountMode()
        {
            // No selection yields null, which the view model receives as distinct from
            // Unspecified.
            if (comboBoxNBSpikeCountMode.SelectedIndex == -1)
            {
                return null;
            }
            switch (comboBoxNBSpikeCountMode.Text)
            {
                case "All in Duration":
                    return enSpikeCountMode.AllInDuration;
                case "Participating Bursts":
                    return enSpikeCountMode.ActiveChannels;
                default:
                    // Any other text maps to Unspecified rather than null.
                    return enSpikeCountMode.Unspecified;
            }
        }
        /// <summary>
        /// Lets the host send a value the user typed but never committed with Enter, Tab or a
        /// ValueChanged; does nothing when no field is pending.
        /// </summary>
        public void ProcessPendingNumericUpDownChanges()
        {
            if (_nudWithUnprocessedKeyPresses != null)
            {
                ProcessNumericUpDownResult(_nudWithUnprocessedKeyPresses);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the participating field starts at 6 within 2 to 12 and the simultaneous
        /// field at 3 within 1 to 12, until Populate sets both maxima to ViewModel.MaxChannels. The
        /// combo box is a drop-down list holding exactly the two strings that GetSpikeCountMode and
        /// Populate match.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(NetworkBurstRunnerSettingsDlg));
            groupBoxNetwork = new GroupBox();
            comboBoxNBSpikeCountMode = new ComboBox();
            labelSpikeCountMode = new Label();
            labelMinSimultaneous = new Label();
            nudNBMinSimultaneousChannels = new NumericUpDown();
            labelMinChannelsParticipating = new Label();
            nudNBMinChannelsParticipating = new NumericUpDown();
            toolTip = new ToolTip(components);
            groupBoxNetwork.SuspendLayout();
            ((ISupportInitialize)nudNBMinSimultaneousChannels).BeginInit();
            ((ISupportInitialize)nudNBMinChannelsParticipating).BeginInit();
            SuspendLayout();
            // 
            // groupBoxNetwork
            // 
            groupBoxNetwork.Controls.Add(comboBoxNBSpikeCountMode);
            groupBoxNetwork.Controls.Add(labelSpikeCountMode);
            groupBoxNetwork.Controls.Add(labelMinSimultaneous);
            groupBoxNetwork.Controls.Add(nudNBMinSimultaneousChannels);
            groupBoxNetwork.Controls.Add(labelMinChannelsParticipating);
            groupBoxNetwork.Controls.Add(nudNBMinChannelsParticipating);
            groupBoxNetwork.Dock = DockStyle.Top;
            groupBoxNetwork.Location = new Point(0, 0);
            groupBoxNetwork.Name = "groupBoxNetwork";
            groupBoxNetwork.Size = new Size(309, 139);
            groupBoxNetwork.TabIndex = 0;
            groupBoxNetwork.TabStop = false;
            groupBoxNetwork.Text = "Network Burst Detector";
            // 
            // comboBoxNBSpikeCountMode
            // 
            comboBoxNBSpikeCountMode.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxNBSpikeCountMode.FormattingEnabled = true;
            comboBoxNBSpikeCountMode.Items.AddRange(new object[] { "All in Duration", "Participating Bursts" });
            comboBoxNBSpikeCountMode.Location = new Point(168, 77);
            comboBoxNBSpikeCountMode.Name = "comboBoxNBSpikeCountMode";
            comboBoxNBSpikeCountMode.Size = new Size(121, 21);
            comboBoxNBSpikeCountMode.TabIndex = 55;
            toolTip.SetToolTip(comboBoxNBSpikeCountMode, resources.GetString("comboBoxNBSpikeCountMode.ToolTip"));
            comboBoxNBSpikeCountMode.SelectedIndexChanged += OnComboBoxNbSpikeCountModeSelectedIndexChanged;
            // 
            // labelSpikeCountMode
            // 
            labelSpikeCountMode.AutoSize = true;
            labelSpikeCountMode.Location = new Point(64, 80);
            labelSpikeCountMode.Name = "labelSpikeCountMode";
            labelSpikeCountMode.Size = new Size(98, 13);
            labelSpikeCountMode.TabIndex = 54;
            labelSpikeCountMode.Text = "Spike Count Mode:";
            // 
            // labelMinSimultaneous
            // 
            labelMinSimultaneous.AutoSize = true;
            labelMinSimultaneous.Location = new Point(19, 53);
            labelMinSimultaneous.Name = "labelMinSimultaneous";
            labelMinSimultaneous.Size = new Size(143, 13);
            labelMinSimultaneous.TabIndex = 53;
            labelMinSimultaneous.Text = "Min. Simultaneous Channels:";
            // 
            // nudNBMinSimultaneousChannels
            // 
            nudNBMinSimultaneousChannels.Location = new Point(170, 51);
            nudNBMinSimultaneousChannels.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
            nudNBMinSimultaneousChannels.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            nudNBMinSimultaneousChannels.Name = "nudNBMinSimultaneousChannels";
            nudNBMinSimultaneousChannels.Size = new Size(80, 20);
            nudNBMinSimultaneousChannels.TabIndex = 51;
            toolTip.SetToolTip(nudNBMinSimultaneousChannels, "Minimum number of channels that are simultaneously bursting");
            nudNBMinSimultaneousChannels.Value = new decimal(new int[] { 3, 0, 0, 0 });
            nudNBMinSimultaneousChannels.ValueChanged += OnNumericUpDownValueChanged;
            nudNBMinSimultaneousChannels.KeyPress += OnNumericUpDownKeyPress;
            // 
            // labelMinChannelsParticipating
            // 
            labelMinChannelsParticipating.AutoSize = true;
            labelMinChannelsParticipating.Location = new Point(24, 27);
            labelMinChannelsParticipating.Name = "labelMinChannelsParticipating";
            labelMinChannelsParticipating.Size = new Size(138, 13);
            labelMinChannelsParticipating.TabIndex = 50;
            labelMinChannelsParticipating.Text = "Min. Channels Participating:";
            // 
            // nudNBMinChannelsParticipating
            // 
            nudNBMinChannelsParticipating.Location = new Point(170, 25);
            nudNBMinChannelsParticipating.Maximum = new decimal(new int[] { 12, 0, 0, 0 });
            nudNBMinChannelsParticipating.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            nudNBMinChannelsParticipating.Name = "nudNBMinChannelsParticipating";
            nudNBMinChannelsParticipating.Size = new Size(80, 20);
            nudNBMinChannelsParticipating.TabIndex = 48;
            toolTip.SetToolTip(nudNBMinChannelsParticipating, "Minimum number of channels participating in the network burst");
            nudNBMinChannelsParticipating.Value = new decimal(new int[] { 6, 0, 0, 0 });
            nudNBMinChannelsParticipating.ValueChanged += OnNumericUpDownValueChanged;
            nudNBMinChannelsParticipating.KeyPress += OnNumericUpDownKeyPress;
            // 
            // NetworkBurstRunnerSettingsDlg
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBoxNetwork);
            Name = "NetworkBurstRunnerSettingsDlg";
            Size = new Size(309, 253);
            groupBoxNetwork.ResumeLayout(false);
            groupBoxNetwork.PerformLayout();
            ((ISupportInitialize)nudNBMinSimultaneousChannels).EndInit();
            ((ISupportInitialize)nudNBMinChannelsParticipating).EndInit();
            ResumeLayout(false);
        }
    }
}
