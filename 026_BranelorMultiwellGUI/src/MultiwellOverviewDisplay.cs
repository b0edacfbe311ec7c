/*
 * Hosts a multiwell plate view with a tool strip along the bottom and an overlay. The tool strip
 * lets the user choose a display style, shows the plate layout and serial number, and, when
 * allowed, lets the user choose a plate region. The overlay shows a progress bar while the plate
 * switches. Callers register styles with AddDisplayStyle and call Initialize with the plate, then
 * feed per-well bitmaps through SetActivityMap and advance time with SetCurrentTime, which blanks
 * bitmaps older than BitmapTimeout. Events from the inner selection panel and the combo boxes are
 * raised again with this control as sender, and most public setters move themselves onto the UI
 * thread.
 */
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
    public class MultiwellOverviewDisplay : UserControl
    {
        // synchronization object to protect the buffers and plate settings from simultaneous access
        private static readonly object updateLock = new object();

        // cb combobox string to enum mapping
        private Dictionary<string, OverviewBitmapTool.enParameter> cbStyleStringToEnum = new Dictionary<string, OverviewBitmapTool.enParameter>();

        // dictionary containing a timestamp for every wellnumber
        private Dictionary<int, long> timeStampLastBitmap = new Dictionary<int, long>();
        private string plateId = "";
        /// <summary>
        /// Holds the time from the latest SetCurrentTime call, and SetActivityMap stamps each new
        /// bitmap with it; a value of -1 in the timestamp dictionary marks a well that has no live
        /// bitmap.
        /// </summary>
        private long currentTimeStamp = -1;
        /// <summary>
        /// SetMuxState lowers this flag while it moves the selection itself, so EvtMuxChanged is
        /// raised for selections the user makes in the mux combo.
        /// </summary>
        private bool notify = true;
        /// <summary>
        /// When this is false, SetMuxUIVisible returns at once, so the mux label and combo stay
        /// hidden as InitializeMuxUI created them.
        /// </summary>
        private readonly bool allowMuxUi;
        private InfoPlate plate;

        private System.ComponentModel.IContainer components;
        private Panel panel;
        private ToolStrip toolStripOverviewDisplay;
        private ToolStripLabel toolStripLabelStyle;
        private ToolStripComboBox toolStripComboBoxStyle;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private BitmapMultiwellSelection multiWellPanel;
        private Panel panelPlateSwitchOverlay;
        private Label labelPlateSwitch;
        private ProgressBar progressBarPlateSwitch;
        private ToolStripLabel toolStripLabelPlate;
        private ToolStripLabel toolStripLabelPlateId;

        public class ParameterEventArgs : EventArgs
        {
            public ParameterEventArgs(OverviewBitmapTool.enParameter parameter)
            {
                Parameter = parameter;
            }

            public OverviewBitmapTool.enParameter Parameter { get; private set; }
        }

        public class MuxChangedEventArgs : EventArgs
        {
            public MuxChangedEventArgs(int mux)
            {
                Mux = mux;
            }

            /// <summary>
            /// Holds the zero-based index of the selected combo item, so the entry shown as 3
            /// arrives as 2.
            /// </summary>
            public int Mux { get; private set; }
        }

        private ToolStripLabel muxLabel;
        private ToolStripComboBox muxCombo;

        /// <summary>
        /// InitializeComponent has to run first, because the handler hookups and InitializeMuxUI
        /// below use the controls it creates.
        /// </summary>
        public MultiwellOverviewDisplay(bool allowMuxUI)
        {
            this.allowMuxUi = allowMuxUI;
            InitializeComponent();
            this.Name = "MultiwellOverview";
            // SetCurrentTime uses this as the age limit for bitmaps, in whatever unit Convert.Time
            // returns for ten seconds.
            this.BitmapTimeout = Branelor.Tools.Convert.Time("10 s");

            // create delegate event handler
            multiWellPanel.EvtActivityMapSize += OnActivityMapSize;
            multiWellPanel.EvtWellFocused += OnWellFocused;
            multiWellPanel.EvtWellActiveStateChanged += OnWellActiveStateChanged;
            multiWellPanel.EvtReset += OnReset;
            this.InitializeMuxUI();

            // SetMuxUIVisible drops calls made before the handle exists, so the visibility is
            // applied again once the handle is created; Initialize must have set plate by then.
            this.HandleCreated += this.OnHandleCreated;
        }

        private void OnHandleCreated(object sender, EventArgs e)
        {
            this.SetMuxUIVisible(this.plate.IsMultiplexPlate());
        }

        private void OnPlateReset(object sender, EventArgs e)
        {
            this.plate = (InfoPlate)sender;
            this.SetMuxUIVisible(this.plate.IsMultiplexPlate());

            // The plate label is refreshed before the serial label, because
            // UpdateToolStripLabelPlateId shows the serial only when the plate label has text.
            UpdateToolStripLabelPlate();
            UpdateToolStripLabelPlateId();
        }

        public void OnPlateIdChanged(object sender, EventArgs e)
        {
            // The new serial arrives as sender rather than in the event arguments, and a sender
            // that is not a string throws InvalidCastException.
            PlateID = (string)sender;
        }

        private delegate void DelegateSetFlag(bool visible);
        public void SetMuxUIVisible(bool visible)
        {
            // Calls made before the handle exists are dropped here and made up for in
            // OnHandleCreated.
            if (this.IsDisposed || !this.IsHandleCreated || !this.allowMuxUi)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetFlag(this.SetMuxUIVisible), new object[] { visible });
                return;
            }

            this.muxLabel.Visible = visible;
            this.muxCombo.Visible = visible;
        }

        private delegate void DelegateNonParam();
        private void UpdateToolStripLabelPlate()
        {
            if (InvokeRequired)
            {
                // Invoke, unlike the BeginInvoke used by the other setters, blocks the calling
                // thread until the label has been updated.
                Invoke(new DelegateNonParam(UpdateToolStripLabelPlate));
                return;
            }

            // The pattern captures greedily from the first opening parenthesis to the last closing
            // one, so a layout string such as "Name (Detail)" shows as "Detail".
            string pattern = @"\((.+)\)";
            GroupCollection groups = Regex.Match(plate.GetLayoutString(), pattern).Groups;
            if (groups != null && groups.Count > 1)
            {
                toolStripLabelPlate.Text = groups[1].Value ?? "";
            }
            else
            {
                toolStripLabelPlate.Text = plate.GetLayoutString();
            }
        }

        public string PlateID
        {
            get { return plateId; }
            set
            {
                plateId = value;
                UpdateToolStripLabelPlateId();
            }
        }

        private void UpdateToolStripLabelPlateId()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateNonParam(UpdateToolStripLabelPlateId));
                return;
            }

            // The serial is hidden while the plate label is empty or no ID has been set, so only
            // the prefix shows.
            if ((toolStripLabelPlate.Text.Length > 0) && (plateId.Length > 0))
            {
                toolStripLabelPlateId.Text = "S/N: " + plateId;
            }
            else
            {
                toolStripLabelPlateId.Text = "S/N: ";
            }
        }

        public long BitmapTimeout { get; set; }

        public void SetEnabled(bool enable)
        {
            // A request made before the handle exists is dropped, not queued.
            if (this.IsDisposed || !this.IsHandleCreated)
            {
                return;
            }

            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetFlag(this.SetEnabled), new object[] { enable });
                return;
            }

            this.Enabled = enable;
        }

        private delegate void DelegateSetMuxState(int muxState);
        public void SetMuxState(int muxState)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new DelegateSetMuxState(this.SetMuxState), new object[] { muxState });
                return;
            }

            // The SelectedIndexChanged handler runs synchronously on this thread, so lowering
            // notify stops it from reporting this programmatic change. A muxState outside 0 to 3
            // throws ArgumentOutOfRangeException.
            this.notify = false;
            this.muxCombo.SelectedIndex = muxState;
            this.notify = true;
        }

        private void InitializeMuxUI()
        {
            this.muxLabel = new ToolStripLabel("Plate Region: ");
            this.muxLabel.Visible = false;
            this.muxCombo = new ToolStripComboBox();
            this.muxCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            // The combo offers four regions, and the event reports the zero-based index rather
            // than these item values.
            this.muxCombo.Items.Add(1);
            this.muxCombo.Items.Add(2);
            this.muxCombo.Items.Add(3);
            this.muxCombo.Items.Add(4);
            this.muxCombo.SelectedIndex = 0;
            this.muxCombo.Visible = false;
            this.muxCombo.SelectedIndexChanged += this.OnMuxComboSelectedIndexChanged;

            // These are appended after the items from InitializeComponent, so the region selector
            // sits at the end of the tool strip.
            this.toolStripOverviewDisplay.Items.Add(muxLabel);
            this.toolStripOverviewDisplay.Items.Add(muxCombo);

            this.muxCombo.Size = new System.Drawing.Size(30, 25);
        }

        private void OnMuxComboSelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.notify)
            {
                this.EvtMuxChanged?.Invoke(this, new MuxChangedEventArgs(this.muxCombo.SelectedIndex));
            }
        }

        public void Initialize(InfoPlate plateInfo)
        {
            // Detaching from the previous plate stops a control that is initialized again from
            // reacting to that plate's resets.
            if (plate != null)
            {
                plate.EvtReset -= OnPlateReset;
            }

            plate = plateInfo;
            plate.EvtReset += OnPlateReset;
            multiWellPanel.Initialize(plateInfo, BitmapMultiwellSelection.enSelectionMode.Single, BitmapMultiwellSelection.enBackgroundDrawMode.White);
            SetMuxUIVisible(plate.IsMultiplexPlate());
        }

        public void Finish()
        {
            multiWellPanel.Finish();
        }

        /// <summary>
        /// Style names not registered through AddDisplayStyle are ignored. The display is cleared
        /// before EvtParameterChanged is raised, so bitmaps a listener sets for the new style
        /// inside its handler are not wiped.
        /// </summary>
        private void OnToolStripComboBoxVisualizationSelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbStyleStringToEnum.ContainsKey(toolStripComboBoxStyle.Text))
            {
                DisplayStyle = cbStyleStringToEnum[toolStripComboBoxStyle.Text];
                ClearDisplay();
                EvtParameterChanged?.Invoke(this, new ParameterEventArgs(DisplayStyle));
            }
        }

        /// <summary>
        /// Rebuilds the timestamp table and then blanks every well. Blanking also writes -1 for
        /// each well of the plate through the indexer, even when InitializeTimeDict skipped an
        /// undefined layout.
        /// </summary>
        private void ClearDisplay()
        {
            // reinitialize old bitmap times
            InitializeTimeDict();

            // clear multiwell panel
            ClearMultiwellPanel();
        }

        public void SetActivityMap(int wellID, System.Drawing.Bitmap bitmap)
        {
            // Stamping with currentTimeStamp ties the bitmap's age to the latest SetCurrentTime
            // call, not to the wall clock.
            lock (updateLock)
            {
                multiWellPanel.SetActivityMap(wellID, bitmap);
                timeStampLastBitmap[wellID] = currentTimeStamp;
            }
        }

        public void AllowActiveStateChange(bool allow)
        {
            multiWellPanel.AllowActiveStateChange = allow;
        }

        public void SetWellStates(Dictionary<int, BitmapWellPanel.enState> activeStates, bool launchEvent)
        {
            multiWellPanel.SetWellStates(activeStates, launchEvent);
        }

        public Dictionary<int, BitmapWellPanel.enState> GetWellStates()
        {
            return multiWellPanel.GetWellStates();
        }

        public void SetFocusedWell(int wellID, bool launchEvent)
        {
            multiWellPanel.SetFocusedWell(wellID, launchEvent);
        }

        public int GetPreferredActivityMapLength()
        {
            return multiWellPanel.PreferredActivityMapSideLength;
        }

        public void ClearMultiwellPanel()
        {
            // Without a plate there are no wells to enumerate, so nothing is cleared.
            if (plate != null)
            {
                // clear bitmaps in multiwell panel and update timestamps
                lock (updateLock)
                {
                    foreach (var wellID in plate.Wells.Keys)
                    {
                        ClearOldBitmap(wellID);
                    }
                }
            }
        }

        private delegate void DelegateAddDisplayStyle(OverviewBitmapTool.enParameter parameter, string styleName);

        public void AddDisplayStyle(OverviewBitmapTool.enParameter parameter, string styleName)
        {
            // The registration is queued on the UI thread, so a caller on another thread may find
            // the style not yet selectable when this call returns.
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateAddDisplayStyle(AddDisplayStyle), new object[] { parameter, styleName });
                return;
            }

            // A repeated styleName is still added to the combo, and then Dictionary.Add throws
            // ArgumentException on the UI thread.
            toolStripComboBoxStyle.Items.Add(styleName);
            cbStyleStringToEnum.Add(styleName, parameter);
        }

        private delegate void DelegateSetDisplayStyle(OverviewBitmapTool.enParameter style);

        public void SetDisplayStyle(OverviewBitmapTool.enParameter style)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateSetDisplayStyle(SetDisplayStyle), new object[] { style });
                return;
            }

            // Selects the first name mapped to style. Setting SelectedIndex raises the combo
            // handler, which updates DisplayStyle, clears the display and raises
            // EvtParameterChanged. An unregistered style, or one already selected, changes
            // nothing.
            foreach (var elem in cbStyleStringToEnum)
            {
                if (elem.Value == style)
                {
                    toolStripComboBoxStyle.SelectedIndex = toolStripComboBoxStyle.FindStringExact(elem.Key);
                    return;
                }
            }
        }

        /// <summary>
        /// Only the style combo handler changes this, so it keeps its default value until a style
        /// is selected.
        /// </summary>
        public OverviewBitmapTool.enParameter DisplayStyle { get; private set; }

        public void SetCurrentTime(long timeStamp)
        {
            currentTimeStamp = timeStamp;

            lock (updateLock)
            {
                // The loop walks a copy of the keys because ClearOldBitmap writes into the
                // dictionary inside the loop.
                foreach (var wellID in timeStampLastBitmap.Keys.ToList())
                {
                    // Example with BitmapTimeout 10 and current time 20: a bitmap stamped 5 is
                    // blanked because 5 < 10, and one stamped 12 is kept. Entries of -1 are
                    // skipped because they are already blank, and no bitmap expires while the
                    // SelectedChannel style is shown.
                    if ((DisplayStyle != OverviewBitmapTool.enParameter.SelectedChannel) && (timeStampLastBitmap[wellID] != -1) &&
                        (timeStampLastBitmap[wellID] < currentTimeStamp - this.BitmapTimeout))
                    {
                        ClearOldBitmap(wellID);
                    }
                }
            }
        }

        /// <summary>
        /// Each well of a plate with a defined layout starts at -1, meaning it has no bitmap yet;
        /// without a plate or with an undefined layout, the table stays empty.
        /// </summary>
        private void InitializeTimeDict()
        {
            lock (updateLock)
            {
                timeStampLastBitmap.Clear();
                if (plate != null)
                {
                    if (plate.PlateLayout != InfoPlate.enPlateLayout.Undefined)
                    {
                        foreach (var elem in plate.Wells)
                        {
                            timeStampLastBitmap.Add(elem.Key, -1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A blank 1×1 bitmap replaces the well's map, and -1 takes the well out of expiry checks;
        /// both callers already hold updateLock.
        /// </summary>
        private void ClearOldBitmap(int wellID)
        {
            var background = new System.Drawing.Bitmap(1, 1);
            multiWellPanel.SetActivityMap(wellID, background);
            timeStampLastBitmap[wellID] = -1;
        }

        private void OnReset(object sender, EventArgs e)
        {
            EvtReset?.Invoke(this, e);
        }

        public event EventHandler<ParameterEventArgs> EvtParameterChanged;
        public event EventHandler<WellPanel.WellClickedEventArgs> EvtWellFocused;
        public event EventHandler<WellPanel.WellActiveStateChangedEventArgs> EvtWellActiveStateChanged;
        public event EventHandler<EventArgs> EvtReset;
        public event EventHandler<MuxChangedEventArgs> EvtMuxChanged;

        private void OnWellActiveStateChanged(object sender, WellPanel.WellActiveStateChangedEventArgs e)
        {
            EvtWellActiveStateChanged?.Invoke(this, e);
        }

        private void OnWellFocused(object sender, WellPanel.WellClickedEventArgs e)
        {
            EvtWellFocused?.Invoke(this, e);
        }

        public event EventHandler<BitmapMultiwellSelection.ActivityMapSizeEventArgs> EvtActivityMapSize;
        private void OnActivityMapSize(object sender, BitmapMultiwellSelection.ActivityMapSizeEventArgs e)
        {
            EvtActivityMapSize?.Invoke(this, e);
        }

        private delegate void DelegatePlateSwitchOverlay();
        /// <summary>
        /// The overlay fills the same area as the well panel and was added before it, so it draws
        /// on top. The tool strip is disabled so that style and region cannot change during the
        /// switch.
        /// </summary>
        public void ShowPlateSwitchOverlay()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegatePlateSwitchOverlay(ShowPlateSwitchOverlay));
                return;
            }

            panelPlateSwitchOverlay.Visible = true;
            progressBarPlateSwitch.Value = 0;
            toolStripOverviewDisplay.Enabled = false;
        }

        public void HidePlateSwitchOverlay()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegatePlateSwitchOverlay(HidePlateSwitchOverlay));
                return;
            }

            panelPlateSwitchOverlay.Visible = false;
            progressBarPlateSwitch.Value = 0;
            toolStripOverviewDisplay.Enabled = true;
        }

        private delegate void DelegatePlateSwitchProgress(int value);
        /// <summary>
        /// The bar keeps the default range of 0 to 100, so a value outside it throws
        /// ArgumentOutOfRangeException on the UI thread.
        /// </summary>
        public void SetPlateSwitchProgress(int value)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegatePlateSwitchProgress(SetPlateSwitchProgress), new object[] { value });
                return;
            }

            progressBarPlateSwitch.Value = value;
        }

        /// <summary>
        /// Keeps the bar centred at 60% of the overlay's width; for a width of 401 the bar starts
        /// at x 80 and is 240 wide.
        /// </summary>
        private void OnPanelPlateSwitchOverlaySizeChanged(object sender, EventArgs e)
        {
            progressBarPlateSwitch.Left = (int)(panelPlateSwitchOverlay.Width * 0.2);
            progressBarPlateSwitch.Width = (int)(panelPlateSwitchOverlay.Width * 0.6);
        }

        /// <summary>
        /// The mux label and combo are created by InitializeMuxUI rather than InitializeComponent,
        /// so they are disposed here explicitly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.muxCombo?.Dispose();
                this.muxLabel?.Dispose();
                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Docking is laid out from the last-added control backwards. The tool strip takes the
        /// bottom first, the two fill panels share what remains, and the overlay, added first, sits
        /// on top.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel = new Panel();
            this.panelPlateSwitchOverlay = new Panel();
            this.labelPlateSwitch = new Label();
            this.progressBarPlateSwitch = new ProgressBar();
            this.multiWellPanel = new BitmapMultiwellSelection();
            this.toolStripOverviewDisplay = new ToolStrip();
            this.toolStripLabelStyle = new ToolStripLabel();
            this.toolStripComboBoxStyle = new ToolStripComboBox();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripLabelPlate = new ToolStripLabel();
            this.toolStripLabelPlateId = new ToolStripLabel();
            this.panel.SuspendLayout();
            this.panelPlateSwitchOverlay.SuspendLayout();
            this.toolStripOverviewDisplay.SuspendLayout();
            this.SuspendLayout();
            //
            // panel
            //
            this.panel.Controls.Add(this.panelPlateSwitchOverlay);
            this.panel.Controls.Add(this.multiWellPanel);
            this.panel.Controls.Add(this.toolStripOverviewDisplay);
            this.panel.Dock = DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(401, 320);
            this.panel.TabIndex = 0;
            //
            // panelPlateSwitchOverlay
            //
            this.panelPlateSwitchOverlay.Controls.Add(this.labelPlateSwitch);
            this.panelPlateSwitchOverlay.Controls.Add(this.progressBarPlateSwitch);
            this.panelPlateSwitchOverlay.Dock = DockStyle.Fill;
            this.panelPlateSwitchOverlay.Location = new System.Drawing.Point(0, 0);
            this.panelPlateSwitchOverlay.Name = "panelPlateSwitchOverlay";
            this.panelPlateSwitchOverlay.Size = new System.Drawing.Size(401, 295);
            this.panelPlateSwitchOverlay.TabIndex = 2;
            this.panelPlateSwitchOverlay.Visible = false;
            this.panelPlateSwitchOverlay.SizeChanged += this.OnPanelPlateSwitchOverlaySizeChanged;
            //
            // labelPlateSwitch
            //
            this.labelPlateSwitch.Anchor = AnchorStyles.None;
            this.labelPlateSwitch.AutoSize = true;
            this.labelPlateSwitch.Location = new System.Drawing.Point(110, 108);
            this.labelPlateSwitch.Name = "labelPlateSwitch";
            this.labelPlateSwitch.Size = new System.Drawing.Size(161, 13);
            this.labelPlateSwitch.TabIndex = 1;
            this.labelPlateSwitch.Text = "Switching to next Plate Region...";
            //
            // progressBarPlateSwitch
            //
            this.progressBarPlateSwitch.Anchor = AnchorStyles.None;
            this.progressBarPlateSwitch.Location = new System.Drawing.Point(78, 141);
            this.progressBarPlateSwitch.Name = "progressBarPlateSwitch";
            this.progressBarPlateSwitch.Size = new System.Drawing.Size(228, 23);
            this.progressBarPlateSwitch.TabIndex = 0;
            //
            // multiWellPanel
            //
            this.multiWellPanel.AllowActiveStateChange = true;
            this.multiWellPanel.AllowMouseClick = true;
            this.multiWellPanel.BackColor = System.Drawing.Color.Transparent;
            this.multiWellPanel.CurrentGroupID = -1;
            this.multiWellPanel.Dock = DockStyle.Fill;
            this.multiWellPanel.Location = new System.Drawing.Point(0, 0);
            this.multiWellPanel.Name = "multiWellPanel";
            this.multiWellPanel.Size = new System.Drawing.Size(401, 295);
            this.multiWellPanel.TabIndex = 1;
            //
            // toolStripOverviewDisplay
            //
            this.toolStripOverviewDisplay.Dock = DockStyle.Bottom;
            this.toolStripOverviewDisplay.Items.AddRange(new ToolStripItem[]
            {
                this.toolStripLabelStyle,
                this.toolStripComboBoxStyle,
                this.toolStripSeparator1,
                this.toolStripLabelPlateId,
                this.toolStripSeparator2,
                this.toolStripLabelPlate
            });
            this.toolStripOverviewDisplay.Location = new System.Drawing.Point(0, 454);
            this.toolStripOverviewDisplay.Name = "toolStripOverviewDisplay";
            this.toolStripOverviewDisplay.Size = new System.Drawing.Size(401, 25);
            this.toolStripOverviewDisplay.TabIndex = 0;
            this.toolStripOverviewDisplay.Text = "toolStrip1";
            //
            // toolStripLabelStyle
            //
            this.toolStripLabelStyle.Name = "toolStripLabelStyle";
            this.toolStripLabelStyle.Size = new System.Drawing.Size(76, 22);
            this.toolStripLabelStyle.Text = "Display Style:";
            //
            // toolStripComboBoxStyle
            //
            this.toolStripComboBoxStyle.DropDownStyle = ComboBoxStyle.DropDownList;
            this.toolStripComboBoxStyle.Name = "toolStripComboBoxStyle";
            this.toolStripComboBoxStyle.Size = new System.Drawing.Size(150, 25);
            this.toolStripComboBoxStyle.SelectedIndexChanged += this.OnToolStripComboBoxVisualizationSelectedIndexChanged;
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 38);
            //
            // toolStripLabelPlate
            //
            this.toolStripLabelPlate.Name = "toolStripLabelPlate";
            this.toolStripLabelPlate.Size = new System.Drawing.Size(157, 33);
            this.toolStripLabelPlate.Text = "Plate: Not inserted";
            //
            // toolStripLabelPlateId
            //
            this.toolStripLabelPlateId.Name = "toolStripLabelPlateId";
            this.toolStripLabelPlateId.Size = new System.Drawing.Size(44, 33);
            this.toolStripLabelPlateId.Text = "";
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 38);
            //
            // MultiwellOverviewDisplay
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Name = "MultiwellOverviewDisplay";
            this.Size = new System.Drawing.Size(401, 320);
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.panelPlateSwitchOverlay.ResumeLayout(false);
            this.panelPlateSwitchOverlay.PerformLayout();
            this.toolStripOverviewDisplay.ResumeLayout(false);
            this.toolStripOverviewDisplay.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
