/*
 * Shows a set of wells as fixed-size panels in a wrapping flow layout under a title bar, and keeps
 * the control's height matched to the rows those panels need at the current width. SetWells
 * rebuilds everything. It clears the old panels, then creates one labelled panel per well and
 * records it in three maps: well to panel, panel back to well, and well to its experiment and
 * label. Panel clicks and active-state changes are mapped back to their well, forwarded with the
 * experiment added, and a click also moves the focus. Changing the wells, resizing and minimizing
 * all end in AdjustSize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Utilities;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// The wells of one experiment (or of several experiments with an equal base) as a row-wrapped
    /// set of labelled well panels under a title bar with minimize and info buttons. One well at a
    /// time has the focus; a click on an active well moves it there.
    /// </summary>
    public class ExperimentWellView : UserControl
    {
        public class WellClickedEventArgs : EventArgs
        {
            public WellClickedEventArgs(WellIdentifier wellID, ExperimentIdentifier experimentIdentifier)
            {
                WellID = wellID;
                ExperimentIdentifier = experimentIdentifier;
            }

            public WellIdentifier WellID { get; }
            public ExperimentIdentifier ExperimentIdentifier { get; }
        }

        public class WellActiveStateChangedEventArgs : EventArgs
        {
            public WellActiveStateChangedEventArgs(WellIdentifier wellID, ExperimentIdentifier experimentIdentifier, bool isActive)
            {
                WellID = wellID;
                ExperimentIdentifier = experimentIdentifier;
                IsActive = isActive;
            }

            public WellIdentifier WellID { get; }
            public ExperimentIdentifier ExperimentIdentifier { get; }
            public bool IsActive { get; }
        }

        public class ExperimentInfoEventArgs : EventArgs
        {
            public ExperimentInfoEventArgs(ExperimentIdentifier experimentIdentifier)
            {
                ExperimentIdentifier = experimentIdentifier;
            }

            public ExperimentIdentifier ExperimentIdentifier { get; }
        }

        /// <summary>
        /// Margin on every side of a well panel. AdjustSize counts it twice per cell, so each well
        /// takes wellSize + 4 pixels across and down.
        /// </summary>
        private const int wellMargin = 2;

        private readonly int wellSize;
        private readonly SvgWellPanels svgPanels;
        private readonly Panel panelTitle = new Panel { Dock = DockStyle.Top, Height = 24 };
        private readonly Label labelTitle = new Label { AutoSize = false, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        private readonly Button buttonMinimize = new Button { Dock = DockStyle.Right, Width = 24, Text = "-", FlatStyle = FlatStyle.Flat };
        private readonly Button buttonInfo = new Button { Dock = DockStyle.Right, Width = 24, Text = "i", FlatStyle = FlatStyle.Flat };
        private readonly FlowLayoutPanel panelWells = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = true };
        private readonly ToolTip toolTip = new ToolTip();
        /// <summary>
        /// The panels and wellOfPanel maps are inverses, and every add and removal touches both.
        /// The click handlers look the sender up in wellOfPanel and then read wells[well], so a
        /// panel missing from either map would throw there.
        /// </summary>
        private readonly Dictionary<WellIdentifier, WellPanelWithLabel> panels = new Dictionary<WellIdentifier, WellPanelWithLabel>();
        private readonly Dictionary<WellPanel, WellIdentifier> wellOfPanel = new Dictionary<WellPanel, WellIdentifier>();
        private Dictionary<WellIdentifier, Tuple<ExperimentIdentifier, string>> wells = new Dictionary<WellIdentifier, Tuple<ExperimentIdentifier, string>>();
        private bool minimized;
        private bool allowActiveStateChange;

        public ExperimentWellView(int wellSize, SvgWellPanels svgPanels, string label)
        {
            this.wellSize = wellSize;
            this.svgPanels = svgPanels;
            labelTitle.Text = label;
            panelTitle.Controls.Add(labelTitle);
            panelTitle.Controls.Add(buttonInfo);
            panelTitle.Controls.Add(buttonMinimize);
            Controls.Add(panelWells);
            Controls.Add(panelTitle);
            buttonMinimize.Click += OnButtonMinimizeClick;
            buttonInfo.Click += OnButtonInfoClick;
            panelWells.SizeChanged += (s, e) => AdjustSize();
            // Starts as the "no well" value (empty Guid, ID -1), the same value RemoveWell
            // restores when the focused well is removed.
            CurrentWell = new WellIdentifier(Guid.Empty, -1);
        }

        public event EventHandler<WellClickedEventArgs> EvtWellClicked;

        public event EventHandler<WellActiveStateChangedEventArgs> EvtWellActiveStateChanged;

        public event EventHandler<ExperimentInfoEventArgs> EvtShowExperimentInfo;

        /// <summary>The focused well; ID -1 while none is.</summary>
        public WellIdentifier CurrentWell { get; private set; }

        /// <summary>Whether a right click may deactivate and reactivate a well.</summary>
        public bool AllowActiveStateChange
        {
            get { return allowActiveStateChange; }
            set
            {
                allowActiveStateChange = value;
                // Pushes the new flag to the existing panels; panels created later in SetWells
                // read it from the field.
                foreach (WellPanel panel in panels.Values)
                    panel.AllowActiveStateChange = value;
            }
        }

        /// <summary>Shows the given wells in their order, each with its experiment and label.</summary>
        public void SetWells(Dictionary<WellIdentifier, Tuple<ExperimentIdentifier, string>> newWells)
        {
            Clear();
            // Copies the dictionary, so the removals in RemoveWell change this copy and not the
            // caller's dictionary.
            wells = new Dictionary<WellIdentifier, Tuple<ExperimentIdentifier, string>>(newWells);
            // Suspending layout makes adding many panels cost one layout pass, at ResumeLayout.
            panelWells.SuspendLayout();
            foreach (var well in newWells)
            {
                // The panel gets the well's numeric ID and the label text from Item2.
                var panel = new WellPanelWithLabel(well.Key.ID, well.Value.Item2, MultiwellSelection.enSelectionMode.Single, new Size(wellSize, wellSize), svgPanels)
                {
                    Size = new Size(wellSize, wellSize),
                    Margin = new Padding(wellMargin),
                    AllowActiveStateChange = allowActiveStateChange
                };
                // Every new well starts Active, so SetDefaultFocus has a well to pick.
                panel.SetState(WellPanel.enState.Active);
                panel.EvtWellClicked += OnWellPanelClicked;
                panel.EvtWellActiveStateChanged += OnWellPanelActiveStateChanged;
                panels.Add(well.Key, panel);
                wellOfPanel.Add(panel, well.Key);
                panelWells.Controls.Add(panel);
            }
            panelWells.ResumeLayout();
            AdjustSize();
        }

        public void RemoveWell(WellIdentifier well)
        {
            if (!panels.ContainsKey(well))
                return;
            WellPanelWithLabel panel = panels[well];
            panelWells.Controls.Remove(panel);
            panels.Remove(well);
            wellOfPanel.Remove(panel);
            wells.Remove(well);
            // The panel is taken out of the layout and all three maps before it is disposed.
            panel.Dispose();
            // If the removed well held the focus, the focus falls back to the "no well" value.
            if (CurrentWell == well)
                CurrentWell = new WellIdentifier(Guid.Empty, -1);
        }

        /// <summary>Removes all wells.</summary>
        public void Clear()
        {
            // Iterates over a snapshot, because RemoveWell deletes from panels while the loop
            // runs.
            foreach (WellIdentifier well in panels.Keys.ToList())
                RemoveWell(well);
        }

        /// <summary>Fits the height to the title and the rows of wells at the current width.</summary>
        public void AdjustSize()
        {
            // Worked example: wellSize 40 gives a cell of 44. At Width 200 with no padding, 4
            // wells fit per row, so 10 wells need (10+3)/4 = 3 rows. The height is then 24 (title)
            // + 132 = 156, or just 24 while minimized. Math.Max keeps perRow at least 1 when the
            // control is narrower than one cell.
            int cell = wellSize + 2 * wellMargin;
            int perRow = Math.Max(1, (Width - panelWells.Padding.Horizontal) / cell);
            int rows = (panels.Count + perRow - 1) / perRow;
            int height = panelTitle.Height + (minimized ? 0 : rows * cell + panelWells.Padding.Vertical);
            // The height is left alone when docked Fill, because the parent sizes the control
            // then. Skipping equal heights stops the resulting OnSizeChanged from setting the
            // height again.
            if (Dock != DockStyle.Fill && Height != height)
                Height = height;
        }

        /// <summary>Focuses the first well that is active or focused.</summary>
        public void SetDefaultFocus()
        {
            // With no match, FirstOrDefault on the dictionary returns a default pair whose Value
            // is null, which the next line tests.
            var first = panels.FirstOrDefault(x => x.Value.GetState() == WellPanel.enState.Active || x.Value.GetState() == WellPanel.enState.Focused);
            if (first.Value != null)
                FocusWell(first.Key);
        }

        public WellPanel.enState GetState(WellIdentifier well)
        {
            // Unlike the other per-well methods, this one throws for a well that is not shown.
            return panels[well].GetState();
        }

        public void SetState(WellIdentifier well, WellPanel.enState state)
        {
            if (!panels.ContainsKey(well))
                return;
            // Focused goes through FocusWell, so only one well ends up focused and CurrentWell
            // follows it.
            if (state == WellPanel.enState.Focused)
                FocusWell(well);
            else
                panels[well].SetState(state);
        }

        /// <summary>Sets every well to the state.</summary>
        public void SetState(WellPanel.enState state)
        {
            // Bypasses FocusWell: passing Focused here marks every well focused and leaves
            // CurrentWell unchanged.
            foreach (WellPanel panel in panels.Values)
                panel.SetState(state);
        }

        public void SetActivityMap(WellIdentifier well, Bitmap activityMap)
        {
            if (panels.ContainsKey(well))
                panels[well].SetActivityMap(activityMap);
        }

        /// <summary>The side length of the activity maps the wells show best.</summary>
        public int GetActivityMapSize()
        {
            // Reads the side length from the first panel, assuming all panels share one; with no
            // wells the result is 0.
            return panels.Count > 0 ? panels.Values.First().ActivityMapSideLength : 0;
        }

        public void ClearAllActivityMaps()
        {
            foreach (WellPanel panel in panels.Values)
                panel.ClearActivityMap();
        }

        /// <summary>Colours the wells with the bitmaps of the set.</summary>
        internal void SetWellStateColor(List<WellIdentifier> wellIDs, WellPanel.WellPanelBitmapSet bitmapSet)
        {
            foreach (WellIdentifier well in wellIDs)
            {
                if (!panels.ContainsKey(well))
                    continue;
                // Switches the panel to group selection mode before giving it the group bitmaps.
                panels[well].SetSelectionMode(MultiwellSelection.enSelectionMode.Groups);
                panels[well].SetGroupColor(bitmapSet);
            }
        }

        public void SetWellToolTip(WellIdentifier well, string toolTipString)
        {
            // All wells share the single toolTip instance, which Dispose releases.
            if (panels.ContainsKey(well))
                panels[well].SetToolTip(toolTip, toolTipString);
        }

        public void SetMinimizeButtonVisibility(bool visible)
        {
            buttonMinimize.Visible = visible;
        }

        public void SetInfoButtonVisibility(bool visible)
        {
            buttonInfo.Visible = visible;
        }

        public void SetLabelVisibility(bool visible)
        {
            foreach (WellPanelWithLabel panel in panels.Values)
                panel.SetLabelVisibility(visible);
        }

        private void FocusWell(WellIdentifier well)
        {
            // Focuses the target and demotes any other focused panel back to Active; wells in any
            // other state keep it.
            foreach (var pair in panels)
            {
                if (pair.Key == well)
                    pair.Value.SetState(WellPanel.enState.Focused);
                else if (pair.Value.GetState() == WellPanel.enState.Focused)
                    pair.Value.SetState(WellPanel.enState.Active);
            }
            CurrentWell = well;
        }

        private void OnWellPanelClicked(object sender, WellPanel.WellClickedEventArgs e)
        {
            // The sender is always one of the panels created in SetWells, so it maps back to its
            // well.
            WellIdentifier well = wellOfPanel[(WellPanel)sender];
            // The focus moves before the event is raised, so handlers already see the new
            // CurrentWell.
            FocusWell(well);
            EvtWellClicked?.Invoke(this, new WellClickedEventArgs(well, wells[well].Item1));
        }

        private void OnWellPanelActiveStateChanged(object sender, WellPanel.WellActiveStateChangedEventArgs e)
        {
            WellIdentifier well = wellOfPanel[(WellPanel)sender];
            // Forwards the panel's new active flag together with the well and its experiment.
            EvtWellActiveStateChanged?.Invoke(this, new WellActiveStateChangedEventArgs(well, wells[well].Item1, e.IsActive));
        }

        private void OnButtonMinimizeClick(object sender, EventArgs e)
        {
            minimized = !minimized;
            // Hiding panelWells while minimized lets AdjustSize shrink the control to the title
            // bar alone.
            panelWells.Visible = !minimized;
            buttonMinimize.Text = minimized ? "+" : "-";
            AdjustSize();
        }

        private void OnButtonInfoClick(object sender, EventArgs e)
        {
            // Reports the experiment of the first well only, and raises nothing when no wells are
            // shown.
            if (wells.Count > 0)
                EvtShowExperimentInfo?.Invoke(this, new ExperimentInfoEventArgs(wells.Values.First().Item1));
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Re-fits the height whenever the width changes, since the number of wells per row
            // depends on it.
            AdjustSize();
        }

        protected override void Dispose(bool disposing)
        {
            // The tooltip is not among the child controls, so it is disposed here explicitly.
            if (disposing)
                toolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
