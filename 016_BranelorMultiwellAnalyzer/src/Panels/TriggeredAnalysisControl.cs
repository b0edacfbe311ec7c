/*
 * Offers a row of toggle buttons, one for electrical stimulation and one per LED wavelength, for
 * choosing what a triggered analysis is relative to. The buttons act like a radio group. Checking
 * one unchecks all the others and sets Selected to that button's trigger; unchecking it sets
 * Selected to a new trigger of type Disabled. Every change goes through the buttons'
 * CheckedChanged handlers, which raise EvtSelectedTriggerChanged unless the notify flag is off.
 * EnableTrigger and DisableAllTriggers turn that flag off, so changes made from code update
 * Selected without raising the event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.SettingsDialogs;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.MultiwellAnalyzer.Properties;
using GalmeNex;

namespace Branelor.MultiwellAnalyzer.Panels
{
    public class TriggeredAnalysisControl : UserControl
    {
        /// <summary>
        /// Lets EnableTrigger re-post itself to the UI thread through BeginInvoke.
        /// </summary>
        private delegate void DelegateEnableTrigger(enAnalysisTriggerSource source, bool enable);

        /// <summary>
        /// Used both as the dictionary key and as the button text of the electrical trigger.
        /// </summary>
        private const string electricalID = "Electrical";
        /// <summary>
        /// Keyed by electricalID or by the LED text from GetLedID; each entry pairs a trigger with
        /// the button that selects it. Two LEDs with the same wavelength give the same key, so only
        /// the first one gets a button.
        /// </summary>
        private Dictionary<string, (SelectedTrigger trigger, CheckBox button)> visibleTriggers;

        /// <summary>
        /// One SVG, loaded in the constructor, that CreateLEDImage recolours for every LED image.
        /// </summary>
        private SvgGraphic ledGraphic;

        public event EventHandler EvtSelectedTriggerChanged;

        /// <summary>
        /// When false, SignalTriggerChanged stays silent. EnableTrigger and DisableAllTriggers
        /// clear it around the changes they make from code.
        /// </summary>
        private bool notify = true;

        /// <summary>
        /// Starts as a SelectedTrigger of type Disabled and falls back to a new one of that type
        /// whenever a button is unchecked or Clear runs.
        /// </summary>
        public SelectedTrigger Selected { get; private set; }

        public TriggeredAnalysisControl()
        {
            InitializeComponent();

            visibleTriggers = new Dictionary<string, (SelectedTrigger trigger, CheckBox button)>();

            Selected = new SelectedTrigger();

            ledGraphic = new SvgGraphic(new MemoryStream(Resources.Multiwell_led_stimulator_settings_dis));
        }

        /// <summary>
        /// Adds the electrical button only once; later calls leave the existing one alone.
        /// SetChildIndex(button, 0) puts it first in the flow panel even if LED buttons were added
        /// before it.
        /// </summary>
        public void AddElectricalTrigger()
        {
            if (!visibleTriggers.ContainsKey(electricalID))
            {
                var trigger = new SelectedTrigger
                {
                    TriggerType = SelectedTrigger.enTriggerType.Electrical
                };

                var button = new CheckBox
                {
                    Appearance = Appearance.Button,
                    TextImageRelation = TextImageRelation.ImageAboveText,
                    Text = electricalID,
                    TextAlign = ContentAlignment.BottomCenter,
                    ImageAlign = ContentAlignment.TopCenter,
                    FlatStyle = FlatStyle.Flat,
                    FlatAppearance =
                    {
                        BorderColor = Colors.ControlIconBlue
                    },
                    Image = Resources.Multiwell_stimulator_stimulus_negpos_gray_noBorder,
                    Checked = false,
                    Height = 50,
                    Width = 60
                };
                button.CheckedChanged += OnElectricalButtonCheckedChanged;

                toolTip.SetToolTip(button, "Triggered analysis relative to electrical stimulation is disabled. Click to enable.");

                flowLayoutPanelButtons.Controls.Add(button);
                flowLayoutPanelButtons.Controls.SetChildIndex(button, 0);
                visibleTriggers.Add(electricalID, (trigger, button));
            }
        }

        /// <summary>
        /// Swaps the image and tool tip to match the new checked state and keeps at most one button
        /// checked.
        /// </summary>
        private void OnElectricalButtonCheckedChanged(object sender, EventArgs e)
        {
            if (visibleTriggers.ContainsKey(electricalID))
            {
                visibleTriggers[electricalID].button.Image = visibleTriggers[electricalID].button.Checked
                    ? Resources.Multiwell_stimulator_stimulus_negpos_orange_noBorder
                    : Resources.Multiwell_stimulator_stimulus_negpos_gray_noBorder;

                if (visibleTriggers[electricalID].button.Checked)
                {
                    toolTip.SetToolTip(visibleTriggers[electricalID].button, "Triggered analysis relative to electrical stimulation is enabled. Click to disable.");

                    // Unchecking the other buttons runs their own handlers first, which set
                    // Selected to Disabled and may raise the event. Selected is assigned only
                    // after this loop, so the electrical trigger is what stays selected. One click
                    // can therefore raise the event twice: once with Selected disabled, then once
                    // with the final choice.
                    foreach (KeyValuePair<string, (SelectedTrigger trigger, CheckBox button)> pair in visibleTriggers)
                    {
                        if (pair.Key != electricalID)
                        {
                            if (pair.Value.button.Checked)
                                pair.Value.button.Checked = false;
                        }
                    }
                    Selected = visibleTriggers[electricalID].trigger;
                }
                else
                {
                    Selected = new SelectedTrigger();
                    toolTip.SetToolTip(visibleTriggers[electricalID].button, "Triggered analysis relative to electrical stimulation is disabled. Click to enable.");
                }
            }
            // This runs even when no electrical entry exists, so the event is raised whenever
            // notify allows.
            SignalTriggerChanged();
        }

        private void SignalTriggerChanged()
        {
            if (notify)
                EvtSelectedTriggerChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keys the button by its wavelength text; if that key already exists, the call does
        /// nothing. Unlike the electrical button, an LED button is appended at the end and carries
        /// its key in Tag, which OnLedButtonCheckedChanged uses to find its entry.
        /// </summary>
        public void AddLedTrigger(InfoLed led)
        {
            string ledID = GetLedID(led);
            if (!visibleTriggers.ContainsKey(ledID))
            {
                var trigger = new SelectedLEDTrigger(led);

                var button = new CheckBox
                {
                    Appearance = Appearance.Button,
                    TextImageRelation = TextImageRelation.ImageAboveText,
                    Text = ledID,
                    TextAlign = ContentAlignment.BottomCenter,
                    ImageAlign = ContentAlignment.TopCenter,
                    FlatStyle = FlatStyle.Flat,
                    FlatAppearance =
                    {
                        BorderColor = Colors.ControlIconBlue
                    },
                    Image = CreateLEDImage(Color.Gray),
                    Checked = false,
                    Tag = ledID,
                    Height = 50,
                    Width = 60
                };
                button.CheckedChanged += OnLedButtonCheckedChanged;

                toolTip.SetToolTip(button, "Triggered analysis relative to optical stimulation at " + ledID + " is disabled. Click to enable.");

                flowLayoutPanelButtons.Controls.Add(button);
                visibleTriggers.Add(ledID, (trigger, button));
            }
        }

        /// <summary>
        /// For example, a wavelength of 470 gives "470 nm", which is also the button text.
        /// </summary>
        private string GetLedID(InfoLed led)
        {
            return led.Wavelength.ToString() + " nm";
        }

        /// <summary>
        /// Detaches the handler that matches each button's trigger type before disposing the
        /// button, then resets Selected. It raises no EvtSelectedTriggerChanged.
        /// </summary>
        public void Clear()
        {
            foreach (KeyValuePair<string, (SelectedTrigger trigger, CheckBox button)> pair in visibleTriggers)
            {
                flowLayoutPanelButtons.Controls.Remove(pair.Value.button);
                if (pair.Value.trigger.TriggerType == SelectedTrigger.enTriggerType.Electrical)
                {
                    pair.Value.button.CheckedChanged -= OnElectricalButtonCheckedChanged;
                }
                else
                {
                    pair.Value.button.CheckedChanged -= OnLedButtonCheckedChanged;
                }
                pair.Value.button.Dispose();
            }
            visibleTriggers.Clear();
            Selected = new SelectedTrigger();
        }

        /// <summary>
        /// Ignores a sender that is not a CheckBox with a string Tag. The old image is disposed
        /// before the new one is set because CreateLEDImage renders a fresh bitmap on every call. A
        /// checked button shows the LED's own colour from LedColorCreator; an unchecked one is
        /// gray.
        /// </summary>
        private void OnLedButtonCheckedChanged(object sender, EventArgs e)
        {
            if (sender is CheckBox button)
            {
                if (button.Tag is string id)
                {
                    if (visibleTriggers.ContainsKey(id))
                    {
                        if (visibleTriggers[id].trigger is SelectedLEDTrigger trigger)
                        {
                            visibleTriggers[id].button.Image?.Dispose();
                            visibleTriggers[id].button.Image = visibleTriggers[id].button.Checked
                                ? CreateLEDImage(LedColorCreator.GetLedColor(trigger.Led))
                                : CreateLEDImage(Color.Gray);

                            if (visibleTriggers[id].button.Checked)
                            {
                                toolTip.SetToolTip(visibleTriggers[id].button, "Triggered analysis relative to optical stimulation at " + id + " is enabled. Click to disable.");

                                // This follows the same order as the electrical handler: the other
                                // buttons are unchecked, and their handlers run, before Selected
                                // is set, so this LED trigger ends up selected.
                                foreach (KeyValuePair<string, (SelectedTrigger trigger, CheckBox button)> pair in visibleTriggers)
                                {
                                    if (pair.Key != id)
                                    {
                                        if (pair.Value.button.Checked)
                                            pair.Value.button.Checked = false;
                                    }
                                }
                                Selected = visibleTriggers[id].trigger;
                            }
                            else
                            {
                                Selected = new SelectedTrigger();
                                toolTip.SetToolTip(visibleTriggers[id].button, "Triggered analysis relative to optical stimulation at " + id + " is disabled. Click to enable.");
                            }
                        }
                    }
                    // Raised even when the tag has no entry in visibleTriggers, as long as notify
                    // allows.
                    SignalTriggerChanged();
                }
            }
        }

        /// <summary>
        /// Replaces the colour currentColor in the shared SVG with the wanted one and renders it at
        /// 24 by 24 pixels. It then swaps the colour back, so the next call finds currentColor in
        /// the SVG again. The caller owns the returned bitmap.
        /// </summary>
        private Bitmap CreateLEDImage(Color color)
        {
            var currentColor = Color.FromArgb(179, 179, 179);
            ledGraphic.ReplaceColor(currentColor, color);
            Bitmap bitmap = ledGraphic.GetBitmap(24, 24);
            ledGraphic.ReplaceColor(color, currentColor);
            return bitmap;
        }

        public void EnableTrigger(enAnalysisTriggerSource source, bool enable)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateEnableTrigger(EnableTrigger), new object[] { source, enable});
                return;
            }

            // Setting Checked below still runs the handlers, so Selected is updated; only the
            // event is held back.
            notify = false;

            // Turning triggers off unchecks only the button of the current selection. If nothing
            // is selected, nothing changes.
            if (!enable || source == enAnalysisTriggerSource.Disabled)
            {
                if (Selected.TriggerType == SelectedTrigger.enTriggerType.Electrical)
                {
                    visibleTriggers[electricalID].button.Checked = false;
                }
                else if (Selected is SelectedLEDTrigger ledTrigger)
                {
                    visibleTriggers[GetLedID(ledTrigger.Led)].button.Checked = false;
                }

                notify = true;
                return;
            }

            // Led0, Led1 and Led2 select the LED whose ID is 0, 1 or 2. A source with no button is
            // ignored, and an unknown source throws.
            switch (source)
            {
                case enAnalysisTriggerSource.ElectricalStimulation:
                    if (visibleTriggers.ContainsKey(electricalID))
                    {
                        visibleTriggers[electricalID].button.Checked = true;
                    }
                    break;
                case enAnalysisTriggerSource.Led0:
                    ActivateLedTrigger(0);
                    break;
                case enAnalysisTriggerSource.Led1:
                    ActivateLedTrigger(1);
                    break;
                case enAnalysisTriggerSource.Led2:
                    ActivateLedTrigger(2);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(source), source, null);
            }

            notify = true;
        }

        /// <summary>
        /// Matches on the LED's ID, not on the wavelength key, and checks nothing if no LED
        /// matches. Checking a button runs OnLedButtonCheckedChanged, which unchecks the rest.
        /// </summary>
        private void ActivateLedTrigger(int id)
        {
            if (visibleTriggers.Values.Any(x => x.trigger is SelectedLEDTrigger led && led.Led.ID == id))
            {
                visibleTriggers.Values.First(x => x.trigger is SelectedLEDTrigger led && led.Led.ID == id).button.Checked = true;
            }
        }

        /// <summary>
        /// Unchecks every button without raising the event; the handlers leave Selected as a
        /// Disabled trigger.
        /// </summary>
        public void DisableAllTriggers()
        {
            notify = false;
            foreach (var pair in visibleTriggers.Values)
            {
                pair.button.Checked = false;
            }
            notify = true;
        }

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
            this.components = new System.ComponentModel.Container();
            this.groupBoxTriggers = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxTriggers.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxTriggers
            // 
            this.groupBoxTriggers.Controls.Add(this.flowLayoutPanelButtons);
            this.groupBoxTriggers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxTriggers.Location = new System.Drawing.Point(0, 0);
            this.groupBoxTriggers.Name = "groupBoxTriggers";
            this.groupBoxTriggers.Size = new System.Drawing.Size(264, 111);
            this.groupBoxTriggers.TabIndex = 0;
            this.groupBoxTriggers.TabStop = false;
            this.groupBoxTriggers.Text = "Triggered Analysis";
            // 
            // flowLayoutPanelButtons
            // 
            this.flowLayoutPanelButtons.AutoScroll = true;
            this.flowLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelButtons.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanelButtons.Margin = new System.Windows.Forms.Padding(1);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            this.flowLayoutPanelButtons.Size = new System.Drawing.Size(258, 92);
            this.flowLayoutPanelButtons.TabIndex = 0;
            // 
            // TriggeredAnalysisControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBoxTriggers);
            this.Name = "TriggeredAnalysisControl";
            this.Size = new System.Drawing.Size(264, 111);
            this.groupBoxTriggers.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBoxTriggers;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelButtons;
        private System.Windows.Forms.ToolTip toolTip;

        /// <summary>
        /// The default trigger type is Disabled, so a plain instance means that no trigger is
        /// chosen.
        /// </summary>
        public class SelectedTrigger
        {
            public enum enTriggerType
            {
                Electrical,
                LED,
                Disabled
            }

            public enTriggerType TriggerType { get; set; }

            public SelectedTrigger()
            {
                TriggerType = enTriggerType.Disabled;
            }
        }

        /// <summary>
        /// An LED trigger keeps the LED it stands for; EnableTrigger and ActivateLedTrigger read
        /// that LED's wavelength and ID.
        /// </summary>
        public class SelectedLEDTrigger : SelectedTrigger
        {
            public InfoLed Led { get; }

            public SelectedLEDTrigger(InfoLed led)
            {
                TriggerType = enTriggerType.LED;
                Led = led;
            }
        }
    }
}
