/*
 * Shows PSTH result panels for one well in a tab control, with one tab per electrode channel or
 * one tab per dose depending on the access mode, and forwards selection events from the tabs and
 * the panels to its owner. Callers set the well and settings with SetWell, then wrap
 * AddDisplayPanel calls between BeginAddDisplayPanels and EndAddDisplayPanels. New pages are
 * staged and only shown at the end, where the remembered channel and dose selections are applied
 * again. UpdateResults sends data to the panel keyed by dose label or channel number, and only
 * when the current mode matches. Most public methods share one lock, and a flag mutes tab events
 * while code changes the selected tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.RawData;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using Branelor.NeuroTools;

namespace Branelor.Multiwell.GUI
{
	public class PSTHControlAnalyzer : UserControl
	{

		#region Members

		/// <summary>
		/// Serializes the public methods that touch psthViews, temporaryPages, the mode and the
		/// remembered selections.
		/// </summary>
		private object configLock = new object();

		/// <summary>
		/// Keyed by dose label in dose mode, or by the channel number as a string in channel mode.
		/// Tab page Names use the dose label or the electrode label, so for channels the dictionary
		/// key and the tab Name differ.
		/// </summary>
		private Dictionary<string, PSTHDisplayPanelAnalyzer> psthViews = new Dictionary<string, PSTHDisplayPanelAnalyzer>();
		private WellIdentifier currentWell;
		private AnalyzerSettings currentSettings;
		private IContainer components;
		private ToolStripButton toolStripButtonMode;

		/// <summary>
		/// Decides how a tab change is read and which panel type the internal loops cast every view
		/// to, so it must match the kind of panels that were added.
		/// </summary>
		private RawDataManager.enAccessMode currentMode;
		/// <summary>
		/// Set to false while code selects a tab, so OnTabPageChanged does not report that change
		/// as a user choice.
		/// </summary>
		private bool notifyTabSelection = true;

		/// <summary>
		/// Remembered even when no tabs exist, so EndAddDisplayPanels can apply it again; -1 and an
		/// empty string mean nothing is selected.
		/// </summary>
		private int selectedChannel = -1;
		private string selectedDose = "";

		private TabControl tabControl;
		private ToolStrip toolStrip;
		/// <summary>
		/// Pages built by AddDisplayPanel wait here until EndAddDisplayPanels adds them all at
		/// once.
		/// </summary>
		private List<TabPage> temporaryPages = new List<TabPage>();

		#endregion

		#region Events

		public event EventHandler<DoseSelectionEventArgs> EvtDoseSelection;

		public event EventHandler<ChannelSelectionEventArgs> EvtChannelSelection;
		public event Action EvtModeSwitch;
		public event Action EvtRepresentativeChannelSelection;

		#endregion

		#region Constructor

		public PSTHControlAnalyzer()
		{
			InitializeComponent();

			// Stays hidden until EndAddDisplayPanels has filled it.
			tabControl.Visible = false;
			tabControl.SelectedIndexChanged += OnTabPageChanged;
			toolStripButtonMode.Enabled = false;
		}

		#endregion

		#region Public methods

		public void EnableControls(bool enable)
		{
			toolStripButtonMode.Enabled = enable;
			tabControl.Enabled = enable;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// In dose mode the tab Name is the dose label and is passed on as is. In channel mode it
		/// is the electrode label, which is mapped back to a channel ID. An unknown label yields -1
		/// and is still raised.
		/// </summary>
		private void OnTabPageChanged(object sender, EventArgs e)
		{
			if (notifyTabSelection && tabControl.SelectedTab != null)
			{
				string selectedTab = tabControl.SelectedTab.Name;
				if (currentMode == RawDataManager.enAccessMode.Dose)
				{
					selectedDose = selectedTab;
					EvtDoseSelection?.Invoke(this, new DoseSelectionEventArgs(currentWell, selectedTab));
				}
				else if (currentMode == RawDataManager.enAccessMode.Channel)
				{
					selectedChannel = GetChannelIDFromLabel(currentWell.ID, selectedTab);
					EvtChannelSelection?.Invoke(this, new ChannelSelectionEventArgs(currentWell, selectedChannel));
				}
			}
		}

		/// <summary>
		/// Linear scan of the current well's recording electrodes; the first label match wins, and
		/// -1 is returned when none matches.
		/// </summary>
		private int GetChannelIDFromLabel(int wellID, string channelLabel)
		{
			foreach (var item in currentSettings.Plate.Wells[wellID].RecordingElectrodes)
			{
				if (item.Label == channelLabel)
				{
					return item.ChannelID;
				}
			}
			return -1;
		}

		/// <summary>
		/// Detaches the handlers before disposing each panel, so a disposed panel cannot still
		/// raise events here. Keeps the current well and settings but hides the tabs and disables
		/// the mode button.
		/// </summary>
		public void Clear()
		{
			lock (configLock)
			{
				foreach (PSTHDisplayPanelAnalyzer p in psthViews.Values)
				{
					p.EvtChannelSelection -= OnViewEvtChannelSelection;
					p.EvtDoseSelection -= OnViewEvtDoseSelection;
					p.EvtRepresentativeChannelSelection -= OnViewEvtRepresentativeChannelSelection;
					p.Dispose();
				}
				tabControl.TabPages.Clear();
				psthViews.Clear();
				toolStripButtonMode.Enabled = false;
				tabControl.Visible = false;
			}
		}

		/// <summary>
		/// Same teardown as Clear, except the tab visibility and button state are left alone.
		/// Panels must be added afterwards for the new well.
		/// </summary>
		public void SetWell(WellIdentifier well, AnalyzerSettings settings)
		{
			lock (configLock)
			{
				foreach (PSTHDisplayPanelAnalyzer p in psthViews.Values)
				{
					p.EvtChannelSelection -= OnViewEvtChannelSelection;
					p.EvtDoseSelection -= OnViewEvtDoseSelection;
					p.EvtRepresentativeChannelSelection -= OnViewEvtRepresentativeChannelSelection;
					p.Dispose();
				}
				tabControl.TabPages.Clear();
				psthViews.Clear();
				currentWell = well;
				currentSettings = settings;
			}
		}

		/// <summary>
		/// For example, channel 12 with electrode label "B3" is stored under key "12" in a tab
		/// titled "Electrode B3" and named "B3". Dictionary.Add throws on a channel that is already
		/// present.
		/// </summary>
		public void AddDisplayPanel(int channel, DilutionSeries dilutionSeries)
		{
			lock (configLock)
			{
				PSTHDisplayPanelAnalyzer channelPanel = new PSTHDisplayChannelPanel(currentWell, currentSettings, dilutionSeries);
				channelPanel.EvtChannelSelection += OnViewEvtChannelSelection;
				channelPanel.EvtDoseSelection += OnViewEvtDoseSelection;
				channelPanel.EvtRepresentativeChannelSelection += OnViewEvtRepresentativeChannelSelection;
				psthViews.Add(channel.ToString(), channelPanel);
				TabPage page = new TabPage("Electrode " + currentSettings.Plate.GetElectrode(channel).Label);
				page.Name = currentSettings.Plate.GetElectrode(channel).Label;
				channelPanel.Dock = DockStyle.Fill;
				page.Controls.Add(channelPanel);
				toolStripButtonMode.Enabled = true;
				temporaryPages.Add(page);
			}
		}

		/// <summary>
		/// Dictionary key, tab text and tab Name are all the dose label.
		/// </summary>
		public void AddDisplayPanel(InfoDose dose, DilutionSeries dilutionSeries)
		{
			lock (configLock)
			{
				PSTHDisplayPanelAnalyzer dosePanel = new PSTHDisplayDosePanel(currentWell, currentSettings, dilutionSeries);
				dosePanel.EvtChannelSelection += OnViewEvtChannelSelection;
				dosePanel.EvtDoseSelection += OnViewEvtDoseSelection;
				dosePanel.EvtRepresentativeChannelSelection += OnViewEvtRepresentativeChannelSelection;
				psthViews.Add(dose.Label, dosePanel);
				TabPage page = new TabPage(dose.Label);
				page.Name = dose.Label;
				page.Controls.Add(dosePanel);
				toolStripButtonMode.Enabled = true;
				temporaryPages.Add(page);
			}
		}

		private void OnViewEvtDoseSelection(object sender, DoseSelectionEventArgs e)
		{
			EvtDoseSelection?.Invoke(this, e);
		}

		private void OnViewEvtChannelSelection(object sender, ChannelSelectionEventArgs e)
		{
			EvtChannelSelection?.Invoke(this, e);
		}

		/// <summary>
		/// Drops any pages still staged from an earlier batch and hides the tabs while the new
		/// batch is built.
		/// </summary>
		public void BeginAddDisplayPanels()
		{
			lock (configLock)
			{
				this.temporaryPages.Clear();
				tabControl.Visible = false;
			}
		}

		public void EndAddDisplayPanels()
		{
			lock (configLock)
			{
				// Applies the channel first and then the dose; each call either selects a tab or
				// pushes the value into every panel, depending on the mode.
				this.tabControl.TabPages.AddRange(temporaryPages.ToArray());
				SetCurrentChannelInternal(selectedChannel);
				SetCurrentDoseInternal(selectedDose);
				tabControl.Visible = true;
				this.temporaryPages.Clear();
			}
		}

		private void OnViewEvtRepresentativeChannelSelection(object sender, EventArgs e)
		{
			EvtRepresentativeChannelSelection?.Invoke();
		}

		/// <summary>
		/// The dose is always stored, but it is only applied once tabs exist; otherwise
		/// EndAddDisplayPanels applies it later.
		/// </summary>
		public void SetCurrentDose(string dose)
		{
			lock (configLock)
			{
				selectedDose = dose;

				if (tabControl.TabCount == 0)
					return;

				SetCurrentDoseInternal(dose);
			}
		}

		private void OnToolStripButtonModeClick(object sender, EventArgs e)
		{
			EvtModeSwitch?.Invoke();
		}

		/// <summary>
		/// Only records the mode and relabels the button; panels that already exist are not rebuilt
		/// here.
		/// </summary>
		public void SetAccessMode(RawDataManager.enAccessMode accessMode)
		{
			lock (configLock)
			{
				currentMode = accessMode;

				if (accessMode == RawDataManager.enAccessMode.Dose)
				{
					toolStripButtonMode.Text = "Show Activity per Channel";
				}
				else if (accessMode == RawDataManager.enAccessMode.Channel)
				{
					toolStripButtonMode.Text = "Show Activity per Concentration";
				}
			}
		}

		private void OnToolStripButtonModeMouseEnter(object sender, EventArgs e)
		{
			toolStripButtonMode.ForeColor = Colors.ControlIconBlue;
		}

		private void OnToolStripButtonModeMouseLeave(object sender, EventArgs e)
		{
			toolStripButtonMode.ForeColor = Color.White;
		}

		/// <summary>
		/// The channel is always stored. It is applied only when tabs exist and the current well
		/// records that channel.
		/// </summary>
		public void SetCurrentChannel(int channelID)
		{
			lock (configLock)
			{
				selectedChannel = channelID;
				if (tabControl.TabCount == 0 || !CurrentWellContainsChannel(channelID))
					return;

				SetCurrentChannelInternal(channelID);
			}
		}

		private bool CurrentWellContainsChannel(int channelID)
		{
			return currentSettings.Plate.Wells[currentWell.ID].RecordingElectrodes.Any(x => x.ChannelID == channelID);
		}

		/// <summary>
		/// In dose mode each dose panel is told the channel. In channel mode the tab named after
		/// the electrode label is selected, with notifications muted.
		/// </summary>
		private void SetCurrentChannelInternal(int channelID)
		{
			if (currentMode == RawDataManager.enAccessMode.Dose)
			{
				foreach (PSTHDisplayDosePanel dosePanel in psthViews.Values)
				{
					dosePanel.SetCurrentChannel(channelID);
				}
			}
			else
			{
				if (!CurrentWellContainsChannel(channelID))
					return;
				string tabName = currentSettings.Plate.GetElectrode(channelID).Label;
				// Skips the change when that tab is already selected or no tab has that Name.
				if (tabName != tabControl.SelectedTab.Name && tabControl.TabPages.ContainsKey(tabName))
				{
					notifyTabSelection = false;
					tabControl.SelectTab(tabName);
					notifyTabSelection = true;
				}
			}
		}

		/// <summary>
		/// Mirrors SetCurrentChannelInternal with the roles of the two modes swapped.
		/// </summary>
		private void SetCurrentDoseInternal(string dose)
		{
			if (currentMode == RawDataManager.enAccessMode.Dose)
			{
				string tabName = dose;
				if (tabName != tabControl.SelectedTab.Name && tabControl.TabPages.ContainsKey(tabName))
				{
					notifyTabSelection = false;
					tabControl.SelectTab(tabName);
					notifyTabSelection = true;
				}
			}
			else
			{
				foreach (PSTHDisplayChannelPanel channelPanel in psthViews.Values)
				{
					channelPanel.SetCurrentDose(dose);
				}
			}
		}

		/// <summary>
		/// Only dose panels mark channels; in channel mode the call does nothing.
		/// </summary>
		public void MarkSelectedChannels(List<int> channelIDs)
		{
			lock (configLock)
			{
				if (currentMode == RawDataManager.enAccessMode.Dose)
				{
					foreach (PSTHDisplayDosePanel dosePanel in psthViews.Values)
					{
						foreach (int channelID in channelIDs)
						{
							dosePanel.MarkChannel(channelID);
						}
					}
				}
			}
		}

		public void UnmarkAllChannels()
		{
			lock (configLock)
			{
				if (currentMode == RawDataManager.enAccessMode.Dose)
				{
					foreach (PSTHDisplayDosePanel dosePanel in psthViews.Values)
					{
						dosePanel.UnmarkAllChannels();
					}
				}
			}
		}

		/// <summary>
		/// Results here are keyed by channel ID, and the call is ignored unless dose mode is on and
		/// a panel exists for that dose.
		/// </summary>
		public void UpdateResults(string dose, Dictionary<int, PSTH> psth, Dictionary<int, List<long>> spikeTimeStamps)
		{
			lock (configLock)
			{
				if (currentMode == RawDataManager.enAccessMode.Dose)
				{
					if (dose != null && psthViews.ContainsKey(dose))
					{
						((PSTHDisplayDosePanel)psthViews[dose]).UpdateResults(psth, spikeTimeStamps);
					}
				}
			}
		}

		/// <summary>
		/// Results here are keyed by dose label, and the call is ignored unless channel mode is on
		/// and a panel exists for that channel.
		/// </summary>
		public void UpdateResults(int channel, Dictionary<string, PSTH> psth, Dictionary<string, List<long>> spikeTimeStamps)
		{
			lock (configLock)
			{
				if (currentMode == RawDataManager.enAccessMode.Channel)
				{
					if (psthViews.ContainsKey(channel.ToString()))
					{
						((PSTHDisplayChannelPanel)psthViews[channel.ToString()]).UpdateResults(psth, spikeTimeStamps);
					}
				}
			}
		}

		#endregion

		#region EventsArgs

		/// <summary>
		/// Carries the well and dose label from a tab change, or from a panel's event, to the
		/// control's subscribers.
		/// </summary>
		public class DoseSelectionEventArgs : EventArgs
		{

			public WellIdentifier Well { get; }
			public string Dose { get; }

			public DoseSelectionEventArgs(WellIdentifier well, string dose)
			{
				this.Well = well;
				this.Dose = dose;
			}
		}

		public class ChannelSelectionEventArgs : EventArgs
		{

			public WellIdentifier Well { get; }
			public int ChannelID { get; }

			public ChannelSelectionEventArgs(WellIdentifier well, int channelID)
			{
				this.Well = well;
				this.ChannelID = channelID;
			}
		}
		#endregion

		#region UI Code

		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(PSTHControlAnalyzer));
			this.tabControl = new System.Windows.Forms.TabControl();
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.toolStripButtonMode = new System.Windows.Forms.ToolStripButton();
			this.toolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl
			// 
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 0);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(808, 506);
			this.tabControl.TabIndex = 2;
			// 
			// toolStrip
			// 
			this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonMode});
			this.toolStrip.Location = new System.Drawing.Point(0, 506);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(808, 25);
			this.toolStrip.TabIndex = 3;
			this.toolStrip.Text = "toolStrip";
			// 
			// toolStripButtonMode
			// 
			this.toolStripButtonMode.AutoToolTip = false;
			this.toolStripButtonMode.BackColor = System.Drawing.Color.FromArgb(0, 111, 180);
			this.toolStripButtonMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripButtonMode.ForeColor = System.Drawing.Color.White;
			this.toolStripButtonMode.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonMode.Image")));
			this.toolStripButtonMode.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonMode.Name = "toolStripButtonMode";
			this.toolStripButtonMode.Size = new System.Drawing.Size(150, 22);
			this.toolStripButtonMode.Text = "Show Activity per Channel";
			this.toolStripButtonMode.Click += new System.EventHandler(this.OnToolStripButtonModeClick);
			this.toolStripButtonMode.MouseEnter += new System.EventHandler(this.OnToolStripButtonModeMouseEnter);
			this.toolStripButtonMode.MouseLeave += new System.EventHandler(this.OnToolStripButtonModeMouseLeave);
			// 
			// PSTHControlAnalyzer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabControl);
			this.Controls.Add(this.toolStrip);
			this.Name = "PSTHControlAnalyzer";
			this.Size = new System.Drawing.Size(808, 531);
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer's component container when it exists, then lets the base class
			// dispose its child controls.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

	}
}
