/*
 * Combines a MeaTraces electrode grid and a FastLine TChart in one split user control. Selecting a
 * channel in the grid plots it in the TChart, together with every marker entity that lists it as a
 * source channel, and deselecting it removes them again. Derived classes assign tChart and
 * Settings and supply the trace handling through AddChannelToTChart, RemoveChannelFromTChart and
 * GetTraceIDForChannel. selectedChannelIDs holds the plotted channels, and channelMap ties
 * displayed channel IDs to layout channels. Marker settings events are forwarded to the TChart
 * only for entities already present there. Multi-step updates run between Suspend and Resume,
 * which hold a mutex.
 */
using Branelor.MeaTrace;
using Branelor.TChart.FastLine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using static Branelor.MeaTrace.MeaTraceSettings;
using static Branelor.MeaTrace.MeaTraces;
using static Branelor.TChart.FastLine.ColorLineTool;
using static Branelor.TChart.FastLine.MarkerTool;

namespace Branelor.MeaTraceAndTChart
{
	/// <summary>
	/// tChart and Settings are never assigned in this class, so a derived class must set both
	/// before any member that reads them runs.
	/// </summary>
	public abstract class MeaTraceAndTChart : UserControl
	{
		/// <summary>
		/// Backing value for MultipleSelection, kept in step with the MeaTrace grid's own setting.
		/// </summary>
		private bool multiSelect;
		protected Branelor.TChart.FastLine.FastLine tChart;
		private IContainer components = null;
		protected SplitContainer splitter;
		protected Branelor.MeaTrace.MeaTraces displayMeaTrace;
		public MeaTraceAndTChartSettings Settings { get; protected set; }
		/// <summary>
		/// Held from Suspend to Resume. A Mutex is recursive for its owning thread, so nested
		/// Suspend calls (ChangeChannelSelection into AddChannelToSelection, for example) do not
		/// block, but every WaitOne needs a matching ReleaseMutex on the same thread.
		/// </summary>
		private readonly Mutex syncMutex = new Mutex();
		/// <summary>
		/// Channels currently plotted in the TChart. Marker add and remove decisions compare marker
		/// source channels against this list.
		/// </summary>
		protected List<int> selectedChannelIDs = new List<int>();
		/// <summary>
		/// Label overrides keyed by channel ID. When a label exists, AddChannelToMeaTrace uses it
		/// instead of the layout name, so overrides survive a layout rebuild.
		/// </summary>
		protected Dictionary<int, string> channelLabels = new Dictionary<int, string>();
		protected Dictionary<int, string> legendLabels = new Dictionary<int, string>();
		/// <summary>
		/// Maps each displayed channel ID (key) to a layout channel ID in Settings.LayoutSettings
		/// (value). The identity map is built in OnSettingChanged; SetDisplayLayout replaces it.
		/// </summary>
		private Dictionary<int, int> channelMap = new Dictionary<int, int>();

		public MeaTraceAndTChart()
		{
			InitializeComponent();
			// displayMeaTrace exists only after InitializeComponent, so this line must follow it.
			// Grid cells of excluded channels are drawn in the control background colour.
			displayMeaTrace.Settings.ColorExcludedPlot = SystemColors.Control;
		}

		public long Tick { get; protected set; }

		public long ConversionFactor { get; protected set; }

		[Category("MEA Cockpit"), Description("MeaTrace Multiple Selections possible")]
		public bool MultipleSelection
		{
			get
			{
				return multiSelect;
			}
			set
			{
				multiSelect = value;
				// Pushed into the grid as well, so the grid's click behaviour matches the branch
				// ChangeChannelSelection takes for Select.
				displayMeaTrace.Settings.MultipleSelection = multiSelect;
			}
		}

		/// <summary>
		/// Get the channel labels shown in the MeaTrace.
		/// </summary>
		public Dictionary<int, string> ChannelLabels
		{
			get
			{
				return channelLabels;
			}
			private set
			{
				channelLabels = value;
			}
		}

		/// <summary>
		/// Get list of selected channel IDs.
		/// </summary>
		public List<int> SelectedChannelIDs
		{
			// Returns the live list rather than a copy, so a caller that changes it changes the
			// control's selection state directly.
			get
			{
				return selectedChannelIDs;
			}
		}

		public event EventHandler<ChannelClickStateEventArgs> EvtChannelClick;

		public event EventHandler<ChannelSelectButtonEventArgs> EvtChannelSelectButtonClick;

		/// <summary>
		/// OnLinedragged event
		/// </summary>
		public event EventHandler<LinePositionEventArgs> EvtLineDragged;

		public event EventHandler<MarkerDragEventArgs> EvtMarkerDragged;

		public event EventHandler EvtLayoutChanged;

		/// <summary>
		/// Add MarkerSources of all markers belonging to one particular channel to TChart.
		/// </summary>
		/// <param name="chID">Channel whose markers should be added as source for the TChart.</param>
		private void AddMarkerForChannel(int chID)
		{
			// Walks a snapshot of the marker IDs. For each entity that has chID among its sources
			// and is not yet in the TChart, it creates a timestamp or duration entity and then
			// pushes its stored appearance. Area markers use a duration entity in the TChart.
			foreach (var markerID in Settings.MarkerEntitySettings.Keys.ToList())
			{
				if (MarkerCanBeAddedToTChart(chID, markerID))
				{
					if (Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Timestamp)
					{
						// Source channels are translated with GetTraceIDForChannel, so the entity
						// attaches to the TChart traces that a derived class uses for those
						// channels.
						tChart.Markers.AddNewMarkerEntity(markerID,
							Settings.MarkerEntitySettings[markerID].SourceChannels.Select(GetTraceIDForChannel).ToList());
					}
					else if (Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Duration
						|| Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Area)
					{
						tChart.Markers.AddNewDurationEntity(markerID,
							Settings.MarkerEntitySettings[markerID].SourceChannels.Select(GetTraceIDForChannel).ToList());
					}
					ApplyMarkerSettingsToTChart(markerID);
				}
			}
		}

		/// <summary>
		/// Reapplies every stored appearance setting after a marker settings reset, but only when
		/// the entity is currently shown in the TChart.
		/// </summary>
		private void OnMarkerReset(object sender, MarkerSettings.ResetEventArgs e)
		{
			if (tChart.Markers.IsMarkerEntityPresent(e.Settings.ID))
			{
				ApplyMarkerSettingsToTChart(e.Settings.ID);
			}
		}

		private void ApplyMarkerSettingsToTChart(int markerID)
		{
			// Pushes colour, position, pointer, title and legend visibility. Transparency and
			// visibility are not set here; they reach the TChart only through their own change
			// handlers.
			if (Settings.MarkerEntitySettings.ContainsKey(markerID))
			{
				MarkerSettings s = Settings.MarkerEntitySettings[markerID];

				tChart.Markers.SetMarkerEntityColor(s.ID, s.ColorInTChart);
				tChart.Markers.SetMarkerEntityPosition(s.ID, s.Position, s.VerticalOffset);
				tChart.Markers.SetMarkerEntityPointer(s.ID, s.PointerStyle, s.PointerSize);
				tChart.Markers.SetMarkerEntityTitle(s.ID, s.Title);
				tChart.Markers.SetVisibilityInLegend(s.ID, s.VisibilityInLegend);
			}
		}

		public void AddMarker(int markerID, long timestamp)
		{
			// Unknown marker IDs are ignored silently.
			if (!Settings.MarkerEntitySettings.ContainsKey(markerID))
			{
				return;
			}

			// Markers placed by value need a y coordinate, so this overload hands them to the y
			// overload with y = 0 and skips the rest.
			if (Settings.MarkerEntitySettings[markerID].Position == enMarkerPos.value)
			{
				AddMarker(markerID, timestamp, 0);
				return;
			}

			// In the grid, the marker is drawn on the trace of every source channel, in the shape
			// that matches its style. This does not depend on whether those channels are selected.
			if (Settings.MarkerEntitySettings[markerID].ShowInMeaTrace)
			{
				if (Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Timestamp)
				{
					foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
					{
						displayMeaTrace.NewMarker(GetTraceIDForChannel(source), timestamp);
					}
				}
				else if (Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Duration)
				{
					foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
					{
						displayMeaTrace.NewDuration(GetTraceIDForChannel(source), timestamp);
					}
				}
				else if (Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Area)
				{
					foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
					{
						displayMeaTrace.NewArea(GetTraceIDForChannel(source), timestamp);
					}
				}
			}
			// The TChart gets the point only while its entity exists, which is while at least one
			// source channel is selected (see AddMarkerForChannel and
			// MarkerCanBeRemovedFromTChart).
			if (tChart.Markers.IsMarkerEntityPresent(markerID))
			{
				tChart.Markers.AddMarker(markerID, timestamp);
			}
		}

		public void AddMarker(int markerID, long timestamp, long y, bool converted = false)
		{
			if (!Settings.MarkerEntitySettings.ContainsKey(markerID))
			{
				return;
			}

			if (Settings.MarkerEntitySettings[markerID].ShowInMeaTrace)
			{
				if (Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Timestamp)
				{
					foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
					{
						displayMeaTrace.NewMarker(GetTraceIDForChannel(source), timestamp);
					}
				}
				else if (Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Duration)
				{
					foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
					{
						displayMeaTrace.NewDuration(GetTraceIDForChannel(source), timestamp);
					}
				}
				else if (Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Area)
				{
					foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
					{
						displayMeaTrace.NewArea(GetTraceIDForChannel(source), timestamp);
					}
				}
			}
			if (tChart.Markers.IsMarkerEntityPresent(markerID))
			{
				// y and the converted flag are passed through unchanged to the TChart marker tool.
				tChart.Markers.AddMarker(markerID, timestamp, y, converted);
			}
		}

		public void ExtendDurationMarker(int markerID, long from, long to)
		{
			if (!Settings.MarkerEntitySettings.ContainsKey(markerID))
			{
				return;
			}

			if (Settings.MarkerEntitySettings[markerID].ShowInMeaTrace)
			{
				foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
				{
					// The grid receives the whole from–to span for each source channel.
					displayMeaTrace.NewDuration(GetTraceIDForChannel(source), from, to);
				}
			}
			// The TChart receives only the new end time and only for Duration-style entities;
			// other styles are extended through ExtendAreaMarker.
			if (tChart.Markers.IsMarkerEntityPresent(markerID)
				&& Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Duration)
			{
				tChart.Markers.ExtendDuration(markerID, to);
			}

		}

		public void ExtendDurationMarker(int markerID, long from, long to, long y, bool converted = false)
		{
			if (!Settings.MarkerEntitySettings.ContainsKey(markerID))
			{
				return;
			}

			if (Settings.MarkerEntitySettings[markerID].ShowInMeaTrace)
			{
				foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
				{
					displayMeaTrace.NewDuration(GetTraceIDForChannel(source), from, to);
				}
			}
			if (tChart.Markers.IsMarkerEntityPresent(markerID)
				&& Settings.MarkerEntitySettings[markerID].MarkerStyle == MarkerSettings.enMarkerStyle.Duration)
			{
				tChart.Markers.ExtendDuration(markerID, to, y, converted);
			}
		}

		public void ExtendAreaMarker(int markerID, long from, long to)
		{
			if (!Settings.MarkerEntitySettings.ContainsKey(markerID))
			{
				return;
			}

			if (Settings.MarkerEntitySettings[markerID].ShowInMeaTrace)
			{
				foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
				{
					displayMeaTrace.NewArea(GetTraceIDForChannel(source), from, to);
				}
			}
			// Unlike ExtendDurationMarker, there is no style check here: any present entity is
			// extended through the TChart duration call, since area entities are created as
			// duration entities.
			if (tChart.Markers.IsMarkerEntityPresent(markerID))
			{
				tChart.Markers.ExtendDuration(markerID, to);
			}

		}
		public void ExtendAreaMarker(int markerID, long from, long to, long y, bool converted = false)
		{
			if (!Settings.MarkerEntitySettings.ContainsKey(markerID))
			{
				return;
			}

			if (Settings.MarkerEntitySettings[markerID].ShowInMeaTrace)
			{
				foreach (var source in Settings.MarkerEntitySettings[markerID].SourceChannels)
				{
					displayMeaTrace.NewArea(GetTraceIDForChannel(source), from, to);
				}
			}
			if (tChart.Markers.IsMarkerEntityPresent(markerID))
			{
				tChart.Markers.ExtendDuration(markerID, to, y, converted);
			}
		}


		/// <summary>
		/// Does nothing when the entity is not in the TChart. Grid markers are not touched.
		/// </summary>
		public void ClearMarker(int markerID)
		{
			if (tChart.Markers.IsMarkerEntityPresent(markerID))
			{
				tChart.Markers.ClearMarker(markerID);
			}
		}

		public void ClearAllMarkers()
		{
			tChart.Markers.ClearMarkers();
		}

		/// <summary>
		/// Set label for MeaTrace
		/// </summary>
		/// <param name="chID">ChannelID</param>
		/// <param name="label">New Label</param>
		public virtual void SetChannelLabel(int chID, string label)
		{
			// Stored before forwarding, so a later layout rebuild in
			// UpdateMeaTraceForNewChannelMap shows the same label again.
			channelLabels[chID] = label;
			displayMeaTrace.SetChannelLabel(chID, label);
		}

		/// <summary>
		/// Set label for TChart
		/// </summary>
		/// <param name="chID">ChannelID</param>
		/// <param name="label">New Label</param>
		public virtual void SetLegendLabel(int chID, string label)
		{
			// Only stored here; this class does not pass legend labels to the TChart itself.
			legendLabels[chID] = label;
		}

		protected void OnPlotRawDataEvtChannelClicked(object sender, MeaTraces.ChannelClickedEventArgs e)
		{
			ChangeChannelSelection(e.ChannelID, e.State);
		}

		/// <summary>
		/// The incoming state is the one the grid raises; Exclude and Include reach listeners under
		/// the same names. IncludeChannel relies on this pairing.
		/// </summary>
		protected virtual void ChangeChannelSelection(int chID, enState state)
		{
			// Translates the grid's state into the event's own enum. s starts as Select and
			// changes only in the Deselect, Exclude and Include branches.
			ChannelClickStateEventArgs.enState s = ChannelClickStateEventArgs.enState.Select;
			if (state == enState.Select)
			{
				// With multiple selection the channel is added to the TChart alongside the others;
				// without it, SelectChannelInternal first removes every channel that was plotted
				// before.
				if (MultipleSelection)
				{
					AddChannelToSelection(chID);
				}
				else
				{
					SelectChannelInternal(chID);
				}
			}
			else if (state == enState.Deselect)
			{
				RemoveChannelFromSelection(chID);
				s = ChannelClickStateEventArgs.enState.Deselect;
			}
			else if (state == enState.Exclude && Settings.ChannelExcludeAllowed)
			{
				RemoveChannelFromSelection(chID);
				// An excluded channel is also taken out of the TChart selection and its grid data
				// is cleared.
				displayMeaTrace.ClearData(chID);
				s = ChannelClickStateEventArgs.enState.Exclude;
			}
			else if (state == enState.Include && Settings.ChannelExcludeAllowed)
			{
				s = ChannelClickStateEventArgs.enState.Include;
			}

			// Raised for every call, whichever branch ran.
			EvtChannelClick?.Invoke(this, new ChannelClickStateEventArgs(s, chID));
		}

		public void SelectChannel(int chID, bool select)
		{
			// Queued asynchronously onto the UI thread, so a call from a worker thread returns
			// before the selection has changed.
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateChannelState(SelectChannel), new object[] { chID, select });
				return;
			}

			// Channels outside the current channelMap are ignored.
			if (channelMap.Keys.Contains(chID))
			{
				if (select)
				{
					// Deselect old channels first
					if (!MultipleSelection)
					{
						// Iterates a copy because the highlight loop must not depend on the list,
						// which ChangeChannelSelection later rewrites. Old highlights are cleared
						// here, while the TChart side is cleared in SelectChannelInternal.
						foreach (var oldChID in selectedChannelIDs.ToList())
						{
							displayMeaTrace.SetSelected(oldChID, false);
						}
					}
					displayMeaTrace.SetSelected(chID, true);   // Highlight MeaTrace Plot.
					ChangeChannelSelection(chID, enState.Select);
				}
				else
				{
					displayMeaTrace.SetSelected(chID, false);
					ChangeChannelSelection(chID, enState.Deselect);
				}
			}
		}

		public void IncludeChannel(int chID, bool include)
		{
			if (InvokeRequired)
			{
				// Uses the blocking Invoke, unlike SelectChannel, so the include or exclude has
				// been applied when a worker-thread caller gets control back.
				Invoke(new DelegateChannelState(IncludeChannel), new object[] { chID, include });
				return;
			}

			if (channelMap.Keys.Contains(chID))
			{
				ChangeChannelSelection(chID, include ? enState.Include : enState.Exclude);
			}
		}

		private void AddChannelToSelection(int chID)
		{
			Suspend();
			// A channel that is already selected is left alone, so its trace and markers are not
			// added twice.
			if (!selectedChannelIDs.Contains(chID))
			{
				selectedChannelIDs.Add(chID);
				AddChannelToTChart(chID);
				AddMarkerForChannel(chID);
			}
			Resume();
		}

		private void RemoveChannelFromSelection(int chID)
		{
			Suspend();
			if (selectedChannelIDs.Contains(chID))
			{
				// The channel leaves the list before the marker check, so
				// MarkerCanBeRemovedFromTChart already sees the reduced selection. Example: marker
				// 5 has sources {3, 4} with both selected; deselecting 3 keeps it, and deselecting
				// 4 removes it.
				selectedChannelIDs.Remove(chID);
				RemoveChannelFromTChart(chID);
				foreach (var markerID in Settings.MarkerEntitySettings.Keys)
				{
					if (MarkerCanBeRemovedFromTChart(markerID))
					{
						tChart.Markers.RemoveMarkerEntity(markerID);
					}
				}
			}
			Resume();
		}

		private void SelectChannelInternal(int chID)
		{
			Suspend();
			// Iterates a copy because the loop removes from the same list. Once every old channel
			// is gone, every present marker entity fails the selected-source test and is removed.
			foreach (var oldChID in selectedChannelIDs.ToList())
			{
				selectedChannelIDs.Remove(oldChID);
				RemoveChannelFromTChart(oldChID);
				foreach (var markerID in Settings.MarkerEntitySettings.Keys)
				{
					if (MarkerCanBeRemovedFromTChart(markerID))
					{
						tChart.Markers.RemoveMarkerEntity(markerID);
					}
				}
			}
			selectedChannelIDs.Clear();

			selectedChannelIDs.Add(chID);
			// The legend is reset before the new channel and its markers are added, so it lists
			// only the new selection.
			tChart.ResetLegend();
			AddChannelToTChart(chID);
			AddMarkerForChannel(chID);
			Resume();
		}

		/// <summary>
		/// True if marker should be removed.
		/// Condition: All source channels are unselected.
		/// </summary>
		private bool MarkerCanBeRemovedFromTChart(int markerID)
		{
			// Removes only when the entity is in the TChart and none of its source channels is
			// selected any more.
			return tChart.Markers.IsMarkerEntityPresent(markerID)
			   && !Settings.MarkerEntitySettings[markerID].SourceChannels.Any(x => { return selectedChannelIDs.Contains(x); });
		}

		private bool MarkerCanBeAddedToTChart(int chID, int markerID)
		{
			// For one channel: the entity must exist in the settings, list chID as a source and
			// not yet be in the TChart, which prevents a second entity with the same ID.
			return Settings.MarkerEntitySettings.ContainsKey(markerID) &&
			   Settings.MarkerEntitySettings[markerID].SourceChannels.Contains(chID) &&
			   !tChart.Markers.IsMarkerEntityPresent(markerID);
		}

		protected void OnSettingChanged(object sender, MeaTraceAndTChartSettings.ResetEventArgs e)
		{
			// Queued onto the UI thread; the handler then runs again there with the same
			// arguments.
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSettingChanged(OnSettingChanged), new object[] { sender, e });
				return;
			}
			Suspend();
			ResetDisplayLayout();
			Resume();

			// The map is rebuilt as identity only when its size no longer matches the layout. A
			// custom map from SetDisplayLayout with the same number of entries is kept. Example:
			// 60 layout channels with a 60-entry custom map keep the map; a switch to 120 layout
			// channels replaces it with 120 pairs k→k.
			if (channelMap.Count != Settings.LayoutSettings.Count)
			{
				channelMap = new Dictionary<int, int>();

				// First create a unity mapping. If would correspond to a rendering of the HighDensity MEA if used with
				// a compatible dataset.
				foreach (var key in Settings.LayoutSettings.Keys)
				{
					channelMap.Add(key, key);
				}
			}

			UpdateMeaTraceForNewChannelMap();

			EvtLayoutChanged?.Invoke(this, EventArgs.Empty);
		}

		private void AddChannelToMeaTrace(int hwChID, ChannelSettings ch)
		{
			// A stored label override wins over the layout's channel name; electrode coordinates
			// always come from the layout entry.
			if (channelLabels.ContainsKey(hwChID))
			{
				displayMeaTrace.AddChannel(hwChID, channelLabels[hwChID], ch.ElectrodeX, ch.ElectrodeY);
			}
			else
			{
				displayMeaTrace.AddChannel(hwChID, ch.Name, ch.ElectrodeX, ch.ElectrodeY);
			}
		}

		/// <summary>
		/// Update the MeaTrace Display after the channelMap has changed, i.e. re-arrange the channels
		/// in the MeaTrace according to the changed channel map.
		/// </summary>
		private void UpdateMeaTraceForNewChannelMap()
		{
			Suspend();
			// Only the displayed channel whose layout ID equals the top-left layout channel gets
			// highlighted afterwards. -1 means that no key maps to it.
			int root = Settings.GetTopLeftChID();
			int selectedID = -1;

			foreach (var key in channelMap.Keys)
			{
				int layoutChannelID = channelMap[key];
				// Displayed channels whose layout ID is missing from Settings.LayoutSettings are
				// not added to the grid, but they still take part in the deselect loop below.
				if (Settings.LayoutSettings.ContainsKey(layoutChannelID))
				{
					AddChannelToMeaTrace(key, Settings.LayoutSettings[layoutChannelID]);
				}

				if (layoutChannelID == root)
				{
					selectedID = key;
				}
			}

			// Tick and conversion factor are applied again after the channels are re-added, using
			// the values stored by SetTick and SetConversionFactor.
			displayMeaTrace.SetTick(Tick);
			displayMeaTrace.SetConversionFactor(ConversionFactor);

			// Unselect all Electrodes first.
			foreach (var key in channelMap.Keys)
			{
				displayMeaTrace.SetSelected(key, false);
			}

			// The selection list is cleared; the top-left channel is only highlighted in the grid,
			// and its marker entities are added to the TChart.
			selectedChannelIDs.Clear();

			if (selectedID != -1)
			{
				displayMeaTrace.SetSelected(selectedID, true);
				AddMarkerForChannel(selectedID);
			}
			Resume();
		}

		/// <summary>
		/// Reset the electrode grid of the MeaTrace according to the Layout Settings.
		/// It is resynchronized with the TChart according to what is selected.
		/// </summary>
		public void ResetDisplayLayout()
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateLayoutReset(ResetDisplayLayout));
				return;
			}
			// Only the reset itself is marshalled. Callers such as OnSettingChanged rebuild
			// channels afterwards through UpdateMeaTraceForNewChannelMap.
			ResetDisplay();
		}

		public void SetDisplayLayout(Dictionary<int, int> newLayout)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateLayoutSet(SetDisplayLayout), new object[] { newLayout });
				return;
			}

			// The dictionary is stored by reference, so later changes the caller makes to it alter
			// the map. Keys are displayed channel IDs and values are layout channel IDs.
			channelMap = newLayout;
			UpdateMeaTraceForNewChannelMap();
		}

		/// <summary>
		/// Reset the electrode grid of the MeaTrace according to the Layout Settings.
		/// It will not be resynchronized with the TChart, any plot traces are removed.
		/// </summary>
		private void ResetDisplay()
		{
			// Grid columns, rows and cell size come from Settings. The grid's selected elements
			// are then cleared.
			displayMeaTrace.SetGridLayout(Settings.GridColumns, Settings.GridRows, Settings.GridWidth, Settings.GridHeight);
			displayMeaTrace.ClearSelectedGridElements();
			// Each selected channel is first removed through the derived class, so subclass
			// bookkeeping is undone before RemoveAll clears the chart.
			foreach (var ch in selectedChannelIDs)
			{
				RemoveChannelFromTChart(ch);
			}
			tChart.RemoveAll();

			selectedChannelIDs.Clear();

			// The zoom history is reset with true, because the axes of the previous traces no
			// longer apply.
			tChart.Zoom.ResetZoomHistory(true);
		}

		/// <summary>
		/// Set Minimum of X-aXis data in milliseconds.
		/// </summary>
		/// <param name="timeStamp"></param>
		public void SetXAxisMinimum(long timeStamp)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetMinimum(SetXAxisMinimum), new object[] { timeStamp });
				return;
			}

			tChart.SetXAxisMinimum(timeStamp);
			// Both views get the same minimum, so their x ranges start together.
			displayMeaTrace.XMin = timeStamp;
		}

		protected abstract void AddChannelToTChart(int chID);
		protected abstract void RemoveChannelFromTChart(int chID);

		public void SetTick(long tick)
		{
			// Stored as well, so UpdateMeaTraceForNewChannelMap can reapply it to the rebuilt
			// grid.
			Tick = tick;
			displayMeaTrace.SetTick(tick);
			tChart.Settings.Tick = tick;
		}

		public void SetConversionFactor(long conversionFactor)
		{
			ConversionFactor = conversionFactor;
			displayMeaTrace.SetConversionFactor(conversionFactor);

			// Only traces already present in the TChart settings are updated here.
			foreach (var ch in tChart.Settings.SettingsTrace.Keys)
				tChart.Settings.SettingsTrace[ch].ConversionFactor = conversionFactor;
		}

		public void SetSignalExponent(int exponent)
		{
			AxisRange range = displayMeaTrace.Settings.YAxisRange;
			// The old exponent must be read before it is overwritten. The y range is rescaled by
			// 10^(old − new) so that the same physical span stays visible. Example: old −6, new
			// −3, factor 10^−3, so a range of 100 becomes 0.1.
			int oldExponent = displayMeaTrace.Settings.SignalExponent;

			displayMeaTrace.YRange = range * Math.Pow(10, oldExponent - exponent);

			displayMeaTrace.Settings.SignalExponent = exponent;
			// The TChart keeps its unit type and takes only the new exponent.
			tChart.Settings.SignalUnit = new DataStream.Unit(tChart.Settings.SignalUnit.Type, exponent);
		}

		public void RemoveMarkerEntity(int id)
		{
			if (Settings.MarkerEntitySettings.ContainsKey(id))
			{
				// Handlers are detached while the entry can still be looked up, because
				// DisconnectFromMarkerSettings reads it from the dictionary.
				DisconnectFromMarkerSettings(id);
				Settings.MarkerEntitySettings.Remove(id);
			}

			// The TChart entity is removed independently, so an entity without a settings entry is
			// still cleared.
			if (tChart.Markers.IsMarkerEntityPresent(id))
			{
				tChart.Markers.RemoveMarkerEntity(id);
			}
		}

		public void AddTimeStampMarkerEntity(int id)
		{
			// Duplicate IDs are ignored. The TChart entity is created later, when a source channel
			// is selected or the source channels change.
			if (!Settings.MarkerEntitySettings.ContainsKey(id))
			{
				Settings.MarkerEntitySettings.Add(id, new MarkerSettings(id, MarkerSettings.enMarkerStyle.Timestamp));
				ConnectWithMarkerSettings(id);
			}
		}

		public void AddDurationMarkerEntity(int id)
		{
			if (!Settings.MarkerEntitySettings.ContainsKey(id))
			{
				Settings.MarkerEntitySettings.Add(id, new MarkerSettings(id, MarkerSettings.enMarkerStyle.Duration));
				ConnectWithMarkerSettings(id);
			}
		}

		public void AddAreaMarkerEntity(int id)
		{
			if (!Settings.MarkerEntitySettings.ContainsKey(id))
			{
				Settings.MarkerEntitySettings.Add(id, new MarkerSettings(id, MarkerSettings.enMarkerStyle.Area));
				ConnectWithMarkerSettings(id);
			}
		}

		private void OnMarkerSourceChannelsChanged(object sender, MarkerSettings.ResetEventArgs e)
		{
			// Checks against the whole current selection rather than one channel, since new source
			// channels may already be selected.
			if (MarkerCanBeAddedToTChart(selectedChannelIDs, e.Settings.ID))
			{
				if (e.Settings.MarkerStyle == MarkerSettings.enMarkerStyle.Timestamp)
				{
					tChart.Markers.AddNewMarkerEntity(e.Settings.ID,
						e.Settings.SourceChannels.Select(GetTraceIDForChannel).ToList());
				}
				else if (e.Settings.MarkerStyle == MarkerSettings.enMarkerStyle.Duration
					|| e.Settings.MarkerStyle == MarkerSettings.enMarkerStyle.Area)
				{
					tChart.Markers.AddNewDurationEntity(e.Settings.ID,
					e.Settings.SourceChannels.Select(GetTraceIDForChannel).ToList());
				}
				ApplyMarkerSettingsToTChart(e.Settings.ID);

			}

			// Area colour in the grid is refreshed when the source channels of a grid-shown area
			// marker change.
			if (e.Settings.ShowInMeaTrace && e.Settings.MarkerStyle == MarkerSettings.enMarkerStyle.Area)
			{
				if (e.Settings.ColorInTChart != null)
				{
					displayMeaTrace.SetAreaColor(e.Settings.ColorInMeaTrace);
				}
			}
		}

		/// <summary>
		/// Check if one of the source channels of MarkerID goes along with one of the selected channels and
		/// the marker is not added yet.
		/// </summary>
		/// <param name="chIDs">List with current selected channels.</param>
		/// <returns>True iff condition applies.</returns>
		private bool MarkerCanBeAddedToTChart(List<int> chIDs, int markerID)
		{
			// Returns true only when the entity is known, not yet in the TChart, and at least one
			// of its source channels appears in chIDs.
			return Settings.MarkerEntitySettings.ContainsKey(markerID) &&
				!tChart.Markers.IsMarkerEntityPresent(markerID) &&
				Settings.MarkerEntitySettings[markerID].SourceChannels.Intersect(chIDs).Any();
		}

		private void OnMarkerPointerChanged(object sender, MarkerSettings.ResetEventArgs e)
		{
			if (tChart.Markers.IsMarkerEntityPresent(e.Settings.ID))
			{
				// Handles both the pointer style event and the pointer size event, since the
				// TChart call sets both values together.
				tChart.Markers.SetMarkerEntityPointer(e.Settings.ID, e.Settings.PointerStyle, e.Settings.PointerSize);
			}
		}

		private void OnMarkerPositionChanged(object sender, MarkerSettings.ResetEventArgs e)
		{
			if (tChart.Markers.IsMarkerEntityPresent(e.Settings.ID))
			{
				tChart.Markers.SetMarkerEntityPosition(e.Settings.ID, e.Settings.Position, e.Settings.VerticalOffset);
			}
		}

		private void OnMarkerColorChanged(object sender, MarkerSettings.ResetEventArgs e)
		{
			if (tChart.Markers.IsMarkerEntityPresent(e.Settings.ID))
			{
				tChart.Markers.SetMarkerEntityColor(e.Settings.ID, e.Settings.ColorInTChart);
			}

			// The grid colour calls carry no marker ID, so they set one colour per marker kind
			// (area, or all other kinds).
			if (e.Settings.ColorInTChart != null)
			{
				if (e.Settings.MarkerStyle == MarkerSettings.enMarkerStyle.Area)
				{
					displayMeaTrace.SetAreaColor(e.Settings.ColorInMeaTrace);
				}
				else
				{
					displayMeaTrace.SetMarkerColor(e.Settings.ColorInMeaTrace);
				}
			}
		}

		private void OnMarkerTitleChanged(object sender, MarkerSettings.ResetEventArgs e)
		{
			// Also requires a selected source channel, which the other change handlers do not
			// check.
			if (selectedChannelIDs.Any(x => { return e.Settings.SourceChannels.Contains(x); })
				&& tChart.Markers.IsMarkerEntityPresent(e.Settings.ID))
			{
				tChart.Markers.SetMarkerEntityTitle(e.Settings.ID, e.Settings.Title);
			}
		}

		private void OnMarkerVisibilityInLegendChanged(object sender, MarkerSettings.ResetEventArgs e)
		{
			if (tChart.Markers.IsMarkerEntityPresent(e.Settings.ID))
			{
				tChart.Markers.SetVisibilityInLegend(e.Settings.ID, e.Settings.VisibilityInLegend);
			}
		}

		private void OnMarkerTransparencyChanged(object sender, MarkerSettings.ResetEventArgs e)
		{
			if (tChart.Markers.IsMarkerEntityPresent(e.Settings.ID))
			{
				tChart.Markers.SetMarkerEntityTransparency(e.Settings.ID, e.Settings.Transparency);
			}
		}

		private void OnMarkerVisibleChanged(object sender, MarkerSettings.ResetEventArgs e)
		{
			if (tChart.Markers.IsMarkerEntityPresent(e.Settings.ID))
			{
				tChart.Markers.SetMarkerEntityVisible(e.Settings.ID, e.Settings.Visible);
			}
		}

		public void SetChannelBorder(int chID, Color color, int width)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateSetBorder(SetChannelBorder), new object[] { chID, color, width });
				return;
			}
			displayMeaTrace.SetChannelBorder(chID, color, width);
		}

		protected void OnChannelSelectButtonClick(object sender, MeaTraces.ChannelSelectButtonEventArgs e)
		{
			// Re-raised with this control as sender; the channel list object is passed on without
			// copying.
			EvtChannelSelectButtonClick?.Invoke(this, new ChannelSelectButtonEventArgs(e.SelectedChannels));
		}

		public void SetSelectButtonState(bool enabled)
		{
			displayMeaTrace.SetSelectButtonState(enabled);
		}

		public virtual void ClearAllTraces()
		{
			tChart.Traces.ClearData();
			displayMeaTrace.ClearData();
		}

		protected void OnSettingsReset(object sender, MeaTraceAndTChartSettings.ResetEventArgs e)
		{
			// Subscribes the handlers of every entry present. Each call adds one more subscription
			// per handler to the same settings object.
			foreach (int id in Settings.MarkerEntitySettings.Keys)
			{
				ConnectWithMarkerSettings(id);
			}
		}

		private void ConnectWithMarkerSettings(int markerID)
		{
			// Every subscription here must have a matching removal in
			// DisconnectFromMarkerSettings, or a removed entry keeps calling into this control.
			Settings.MarkerEntitySettings[markerID].EvtReset += OnMarkerReset;
			Settings.MarkerEntitySettings[markerID].EvtColorChanged += OnMarkerColorChanged;
			Settings.MarkerEntitySettings[markerID].EvtPositionChanged += OnMarkerPositionChanged;
			Settings.MarkerEntitySettings[markerID].EvtPointerStyle += OnMarkerPointerChanged;
			Settings.MarkerEntitySettings[markerID].EvtPointerSize += OnMarkerPointerChanged;
			Settings.MarkerEntitySettings[markerID].EvtSourceChannels += OnMarkerSourceChannelsChanged;
			Settings.MarkerEntitySettings[markerID].EvtTitle += OnMarkerTitleChanged;
			Settings.MarkerEntitySettings[markerID].EvtVisibilityInLegend += OnMarkerVisibilityInLegendChanged;
			Settings.MarkerEntitySettings[markerID].EvtVisibleChanged += OnMarkerVisibleChanged;
			Settings.MarkerEntitySettings[markerID].EvtTransparencyChanged += OnMarkerTransparencyChanged;
		}


		private void DisconnectFromMarkerSettings(int markerID)
		{
			Settings.MarkerEntitySettings[markerID].EvtReset -= OnMarkerReset;
			Settings.MarkerEntitySettings[markerID].EvtColorChanged -= OnMarkerColorChanged;
			Settings.MarkerEntitySettings[markerID].EvtPositionChanged -= OnMarkerPositionChanged;
			Settings.MarkerEntitySettings[markerID].EvtPointerStyle -= OnMarkerPointerChanged;
			Settings.MarkerEntitySettings[markerID].EvtPointerSize -= OnMarkerPointerChanged;
			Settings.MarkerEntitySettings[markerID].EvtSourceChannels -= OnMarkerSourceChannelsChanged;
			Settings.MarkerEntitySettings[markerID].EvtTitle -= OnMarkerTitleChanged;
			Settings.MarkerEntitySettings[markerID].EvtVisibilityInLegend -= OnMarkerVisibilityInLegendChanged;
			Settings.MarkerEntitySettings[markerID].EvtVisibleChanged -= OnMarkerVisibleChanged;
			Settings.MarkerEntitySettings[markerID].EvtTransparencyChanged -= OnMarkerTransparencyChanged;
		}

		public void SetMarkerMovable(int markerID, bool movable)
		{
			if (tChart.Markers.IsMarkerEntityPresent(markerID))
			{
				tChart.Markers.SetMarkerEntityMovable(markerID, movable);
			}
		}

		/// <summary>
		/// By default the trace ID equals the channel ID. Overrides change which TChart traces
		/// every marker source list resolves to.
		/// </summary>
		protected virtual int GetTraceIDForChannel(int chID)
		{
			return chID;
		}

		public void AddColorLine(int lineID, enLineOrientation orientation, Color color, string label)
		{
			tChart.ColorLines.AddLine(lineID, orientation, color, label);
		}

		public void RemoveColorLine(int lineID)
		{
			tChart.ColorLines.RemoveLine(lineID);
		}

		public void RemoveAllColorLines()
		{
			tChart.ColorLines.RemoveLines();
		}

		public void SetColorLineVisible(int lineID, bool visible)
		{
			tChart.ColorLines.SetLineVisible(lineID, visible);
		}

		public void SetColorLinePosition(int lineID, long position)
		{
			tChart.ColorLines.SetLinePosition(lineID, position);
		}

		public long GetLinePosition(int lineID)
		{
			return tChart.ColorLines.GetLinePosition(lineID);
		}

		protected void OnLineDragged(LinePositionEventArgs e)
		{
			// Protected so that a derived class can forward line drags from its TChart to
			// EvtLineDragged listeners.
			EvtLineDragged?.Invoke(this, e);
		}

		public void SetColorLineMovable(int lineID, bool movable)
		{
			tChart.ColorLines.SetMovable(lineID, movable);
		}

		public void SetColorLineColor(int lineID, Color color)
		{
			tChart.ColorLines.SetColor(lineID, color);
		}

		public void SetColorLineTransparency(int lineID, int transparency)
		{
			tChart.ColorLines.SetTransparency(lineID, transparency);
		}

		public IEnumerable<int> GetColorLineIDs()
		{
			return tChart.ColorLines.GetLineIDs();
		}

		protected void OnMarkerDragged(object sender, MarkerDragEventArgs e)
		{
			EvtMarkerDragged?.Invoke(this, e);
		}

		public void SetMarkerPosition(int markerID, int index, long timestamp, long y, bool converted = false)
		{
			if (tChart.Markers.IsMarkerEntityPresent(markerID))
			{
				tChart.Markers.SetMarkerPosition(markerID, index, timestamp, y, converted);
			}
		}

		public Tuple<long, long> GetMarkerPosition(int markerID, int pointIndex)
		{
			return tChart.Markers.GetMarkerPosition(markerID, pointIndex);
		}

		public void Suspend(bool suspendTChart = false)
		{
			// Blocks until the mutex is free. Passing true also suspends TChart painting, and the
			// matching Resume must then pass true as well, or painting stays suspended.
			syncMutex.WaitOne();
			if (suspendTChart)
			{
				tChart.SuspendPaint();
			}
		}

		public void Resume(bool resumeTChart = false)
		{
			if (resumeTChart)
			{
				tChart.ResumePaint();
			}
			// Must run on the thread that called Suspend, because a Mutex can be released only by
			// its owner.
			syncMutex.ReleaseMutex();
		}

		public long GetTChartXAxisMaximum()
		{
			// Converts from chart units back to the stored unit. The cast to long drops any
			// fraction; for example, 1500 with a unit factor of 1000 gives 1.
			return (long)(tChart.XAxisMaximum / tChart.Settings.XAxisUnitFactor);
		}

		public void AddControlToTChartToolStrip(ToolStripItem c)
		{
			tChart.AddControlToToolStrip(c);
		}

		public void SetAutoRepaintMode(bool mode)
		{
			tChart.TChart.AutoRepaint = mode;
		}

		public void SetTChartCursor(Cursor cursor)
		{
			tChart.TChart.Cursor = cursor;
		}

		public void TChartZoomIn()
		{
			tChart.Zoom.YZoomIn();
		}

		public void TChartZoomOut()
		{
			tChart.Zoom.YZoomOut();
		}

		public void TChartYAdjustSignal()
		{
			tChart.Zoom.YAdjustSignal();
		}

		public void SetTChartNumericUpDownDurationLimits(decimal minimum, decimal maximum)
		{
			tChart.SetNumericUpDownDurationLimits(minimum, maximum);
		}

		public void SetTChartNumericUpDownPreLimits(decimal minimum, decimal maximum)
		{
			tChart.SetNumericUpDownPreLimits(minimum, maximum);
		}

		public void SetTChartNumericUpDownPostLimits(decimal minimum, decimal maximum)
		{
			tChart.SetNumericUpDownPostLimits(minimum, maximum);
		}

		protected override void Dispose(bool disposing)
		{
			// components is never assigned in this class, so normally only the base disposal runs.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// displayMeaTrace fills the top panel of a horizontally split container, 170 of 428 pixels
		/// high at design size. Panel2 is left empty here.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitter = new SplitContainer();
			this.displayMeaTrace = new Branelor.MeaTrace.MeaTraces();
			((ISupportInitialize)(this.splitter)).BeginInit();
			this.splitter.Panel1.SuspendLayout();
			this.splitter.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitter
			// 
			this.splitter.Dock = DockStyle.Fill;
			this.splitter.Location = new Point(0, 0);
			this.splitter.Name = "splitter";
			this.splitter.Orientation = Orientation.Horizontal;
			this.splitter.Panel1.Controls.Add(this.displayMeaTrace);
			this.splitter.Size = new Size(510, 428);
			this.splitter.SplitterDistance = 170;
			this.splitter.TabIndex = 0;
			// 
			// displayMeaTrace
			// 
			this.displayMeaTrace.Dock = DockStyle.Fill;
			this.displayMeaTrace.Location = new Point(0, 0);
			this.displayMeaTrace.Name = "displayMeaTrace";
			this.displayMeaTrace.Size = new Size(510, 170);
			this.displayMeaTrace.TabIndex = 0;
			this.displayMeaTrace.ToolStripExcludeControlVisible = true;
			this.displayMeaTrace.ToolStripSelectControlVisible = true;
			this.displayMeaTrace.ToolStripVisible = true;
			this.displayMeaTrace.ToolStripXSpanControlVisible = true;
			this.displayMeaTrace.ToolStripYAxisControlsVisible = true;
			// 
			// MeaTraceAndTChart
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.splitter);
			this.Name = "MeaTraceAndTChart";
			this.Size = new Size(510, 428);
			this.splitter.Panel1.ResumeLayout(false);
			((ISupportInitialize)(this.splitter)).EndInit();
			this.splitter.ResumeLayout(false);
			this.ResumeLayout(false);
		}


		public class ChannelClickStateEventArgs : EventArgs
		{
			/// <summary>
			/// Separate from the grid's state enum; ChangeChannelSelection maps one to the other.
			/// </summary>
			public enum enState { Select, Deselect, Exclude, Include }

			public ChannelClickStateEventArgs(enState s, int chID) { State = s; ChID = chID; }

			public enState State { get; }

			public int ChID { get; }
		}

		public class ChannelSelectButtonEventArgs : EventArgs
		{
			public ChannelSelectButtonEventArgs(List<int> channels) { Channels = channels; }
			public List<int> Channels { get; set; }
		}

		/// <summary>
		/// Delegate types used to marshal public calls onto the UI thread via Invoke or
		/// BeginInvoke.
		/// </summary>
		private delegate void DelegateChannelState(int chID, bool state);
		private delegate void DelegateSettingChanged(object sender, MeaTraceAndTChartSettings.ResetEventArgs e);
		private delegate void DelegateLayoutReset();
		private delegate void DelegateLayoutSet(Dictionary<int, int> newLayout);
		private delegate void DelegateSetMinimum(long timestamp);
		private delegate void DelegateSetBorder(int chID, Color color, int width);
	}
}
