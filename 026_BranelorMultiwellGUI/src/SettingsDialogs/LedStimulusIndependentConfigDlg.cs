/*
 * Shows one tab per LED that has an entry in the definition's Stimuli, each holding a channel
 * editor, followed by a shared Timing tab. Initialize disposes and rebuilds the LED tabs. Each tab
 * icon is either a coloured bitmap stored under a per-LED key (enabled) or the grey bitmap at
 * image index 0 (disabled). Setting and enable changes from the channel editors refresh the timing
 * view, and enable changes are passed on through EvtEnableChanged. The Timing tab is dropped when
 * the stimulator has a single LED.
 */
using Branelor.Multiwell.Settings.Stimulator;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Drawing2D;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
    public class LedStimulusIndependentConfigDlg : UserControl
    {
        private InfoLedStimulator stimulator;
        /// <summary>
        /// Keyed by LED ID. It holds only LEDs that have an entry in Stimuli, so the Timing tab is
        /// never in it.
        /// </summary>
        private Dictionary<int, TabPage> ledTabs;
        private LedStimulusIndependentTimingDlg timingDlg;
        /// <summary>
        /// Created once in the constructor and reused by every Initialize call.
        /// </summary>
        private TabPage timingPage;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.TabControl tabControlLeds;
        private ToolTip toolTip;
        public Func<double, double> AmplitudeConverter { get; set; }
        private ImageList imageList;
        public event EventHandler<LedEnableChangedEventArgs> EvtEnableChanged;

        public LedStimulusIndependentConfigDlg()
        {
            InitializeComponent();

            ledTabs = new Dictionary<int, TabPage>();

            // Here we need to convert the amplitude values to mA
            // during GUI update where they are displayed to the user.
            AmplitudeConverter = x => x / 1000000.0;
            // Added before any per-LED image so that it sits at index 0, which disabled tabs refer
            // to through ImageIndex 0.
            var disabedLedBmp = CreateDisabledLedBitmap(24, 24);
            imageList.Images.Add(disabedLedBmp);

            timingDlg = new LedStimulusIndependentTimingDlg();
            timingDlg.Dock = DockStyle.Fill;
            timingPage = new TabPage("Timing");
            timingPage.Controls.Add(timingDlg);
            tabControlLeds.TabPages.Add(timingPage);
        }

        public void Initialize(LedStimulusDefinition config, InfoLedStimulator stimulator)
        {
            this.stimulator = stimulator;

            // Only LED pages and their channel editors are disposed. The Timing page is outside
            // ledTabs, so the Clear below merely detaches it before it is added back last.
            foreach (var page in ledTabs.Values)
            {
                foreach (var ctrl in page.Controls)
                {
                    if (ctrl is LedChannelSettingsDlg dlg)
                    {
                        dlg.Dispose();
                    }
                }
                page.Dispose();
            }
            tabControlLeds.TabPages.Clear();
            ledTabs.Clear();

            // Ordering by ID gives tabs in ascending LED ID, with Timing after all of them.
            foreach (var led in stimulator.Leds.OrderBy(x => x.ID))
            {
                if (config.Stimuli.ContainsKey(led.ID))
                {
                    var tab = new TabPage($"{led.Name} ({led.Wavelength} nm)");
                    var ledSettingsDlg = new LedChannelSettingsDlg();
                    ledSettingsDlg.AmplitudeConverter = AmplitudeConverter;
                    ledSettingsDlg.Populate(led, config.Stimuli[led.ID], stimulator.MaxPulseRepeats);
                    ledSettingsDlg.Dock = DockStyle.Fill;
                    ledSettingsDlg.EvtEnableChanged += OnLedEnabledChanged;
                    ledSettingsDlg.EvtSettingChanged += OnSettingChanged;
                    tab.Controls.Add(ledSettingsDlg);
                    ledTabs.Add(led.ID, tab);
                    tabControlLeds.TabPages.Add(tab);
                    var ledBmp = CreateLedBitmap(LedColorCreator.GetLedColor(led), 24, 24);
                    // Enabled icons are looked up by a per-LED key; a repeat Initialize
                    // replaces the image already stored for the same LED.
                    var ledKey = $"led{led.ID}";
                    imageList.Images.RemoveByKey(ledKey);
                    imageList.Images.Add(ledKey, ledBmp);
                    if (config.Stimuli[led.ID].Enabled)
                        tab.ImageKey = ledKey;
                    else
                        tab.ImageIndex = 0;
                }
            }
            tabControlLeds.TabPages.Add(timingPage);
            timingDlg.AmplitudeConverter = AmplitudeConverter;
            timingDlg.Initialize(config, stimulator);

            // Tests the stimulator's LED count rather than the number of tabs created. The page
            // returns on the next Initialize and is removed again if the count is still 1.
            if (stimulator.Leds.Count == 1)
            {
                tabControlLeds.TabPages.Remove(timingPage);
            }
        }

        /// <summary>
        /// Reaches only the per-LED channel editors. The timing editor is left unchanged.
        /// </summary>
        public void EnableControls(bool enable)
        {
            foreach (var tab in ledTabs.Values)
            {
                foreach (var ctrl in tab.Controls)
                {
                    if (ctrl is LedChannelSettingsDlg ledDlg)
                    {
                        ledDlg.EnableControls(enable);
                    }
                }
            }
        }

        private void OnSettingChanged(object sender, LedChannelSettingsDlg.SettingChangedEventArgs e)
        {
            timingDlg.UpdateStimulusDisplay();
        }

        /// <summary>
        /// The key is rebuilt as "led" plus the ID, matching the key Initialize stored, so an
        /// enabled tab gets back its coloured icon. The event is forwarded with the channel editor
        /// as sender.
        /// </summary>
        private void OnLedEnabledChanged(object sender, LedEnableChangedEventArgs e)
        {
            if (e.NewEnableState)
                ledTabs[e.LED].ImageKey = $"led{stimulator.GetLedInfo(e.LED).ID}";
            else
                ledTabs[e.LED].ImageIndex = 0;
            timingDlg.UpdateStimulusDisplay();
            EvtEnableChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Fills an ellipse covering the whole bitmap with a radial gradient from white at the
        /// centre to the given colour at the edge. Corners outside the ellipse keep the new
        /// bitmap's transparent pixels.
        /// </summary>
        private Bitmap CreateLedBitmap(Color color, int width, int height)
        {
            var ledBitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(ledBitmap))
            {
                graphics.SmoothingMode = SmoothingMode.HighQuality;

                // Create a round shape for the LED
                var cylindricalPath = new GraphicsPath();
                cylindricalPath.AddEllipse(0, 0, width, height);

                // Apply a gradient to simulate depth and lightness
                using (var gradientBrush = new PathGradientBrush(cylindricalPath))
                {
                    gradientBrush.CenterColor = Color.White; // Lightest color
                    gradientBrush.SurroundColors = new[] { color };

                    // Draw the LED with the gradient
                    graphics.FillEllipse(gradientBrush, 0, 0, width, height);
                }

            }
            return ledBitmap;
        }

        /// <summary>
        /// Same drawing as CreateLedBitmap, with light grey as the edge colour.
        /// </summary>
        private Bitmap CreateDisabledLedBitmap(int width, int height)
        {
            var ledBitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(ledBitmap))
            {
                graphics.SmoothingMode = SmoothingMode.HighQuality;

                // Create a round shape for the LED
                var cylindricalPath = new GraphicsPath();
                cylindricalPath.AddEllipse(0, 0, width, height);

                // Apply a gradient to simulate depth and lightness
                using (var gradientBrush = new PathGradientBrush(cylindricalPath))
                {
                    gradientBrush.CenterColor = Color.White; // Lightest color
                    gradientBrush.SurroundColors = new[] { Color.LightGray };

                    // Draw the LED with the gradient
                    graphics.FillEllipse(gradientBrush, 0, 0, width, height);
                }

            }
            return ledBitmap;
        }


        /// <summary>
        /// The Timing page and editor are disposed directly, because with a single LED the page is
        /// not attached to the tab control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                timingPage?.Dispose();
                timingDlg?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tableLayoutPanel = new TableLayoutPanel();
            tabControlLeds = new TabControl();
            toolTip = new ToolTip(components);
            imageList = new ImageList(components);
            tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            tableLayoutPanel.ColumnCount = 1;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tableLayoutPanel.Controls.Add(tabControlLeds, 0, 0);
            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.Location = new Point(0, 0);
            tableLayoutPanel.Name = "tableLayoutPanel";
            tableLayoutPanel.RowCount = 1;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            tableLayoutPanel.Size = new Size(729, 406);
            tableLayoutPanel.TabIndex = 0;
            // 
            // tabControlLeds
            // 
            tabControlLeds.Dock = DockStyle.Fill;
            tabControlLeds.ImageList = imageList;
            tabControlLeds.Location = new Point(3, 3);
            tabControlLeds.Multiline = true;
            tabControlLeds.Name = "tabControlLeds";
            tabControlLeds.SelectedIndex = 0;
            tabControlLeds.Size = new Size(723, 400);
            tabControlLeds.TabIndex = 0;
            // 
            // imageList
            // 
            imageList.ColorDepth = ColorDepth.Depth8Bit;
            imageList.ImageSize = new Size(24, 24);
            imageList.TransparentColor = Color.Transparent;
            // 
            // LedStimulusIndependentConfigDlg
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel);
            Name = "LedStimulusIndependentConfigDlg";
            Size = new Size(729, 406);
            tableLayoutPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
