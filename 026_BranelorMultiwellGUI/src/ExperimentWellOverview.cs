/*
 * Shows the wells of every experiment in an AnalyzerSettingsCollection as a vertical stack of
 * ExperimentWellView controls inside a scrolling panel. Experiments for which
 * ExperimentIdentifier.HasEqualBase holds are grouped into one shared view. Experiments arrive
 * from the constructor, from PopulateFromSettings, or from the collection's add, remove and reset
 * events, and methods that can be reached off the UI thread re-post themselves with BeginInvoke or
 * Invoke before touching controls. Each group records which wells belong to which experiment, so a
 * shared view can be rebuilt on merge and shrunk on removal. One focused experiment is tracked, a
 * sentinel identifier meaning none, and well clicks, active-state changes and info requests from
 * the views are re-raised as this control's own events.
 */
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI
{
    /// <summary>
    /// A user control whose only child is the scrolling panel; every ExperimentWellView created
    /// here is added to that panel, not to the control itself.
    /// </summary>
    public class ExperimentWellOverview : UserControl
    {
        /// <summary>
        /// Pairs one ExperimentWellView with the experiments it displays and the wells each of them
        /// contributes; a well listed by several experiments is shown once in the view.
        /// </summary>
        class MultiExperimentWellView
        {
            public Dictionary<ExperimentIdentifier, List<WellIdentifier>> Experiments { get; set; }

            public ExperimentWellView View { get; set; }

            public bool IsBaseExperiment(ExperimentIdentifier exp)
            {
                // An empty group matches nothing; otherwise exp fits here only if HasEqualBase
                // holds between it and every experiment already in the group, so a single mismatch
                // keeps it out.
                return Experiments.Count > 0 && Experiments.All(x => ExperimentIdentifier.HasEqualBase(x.Key, exp));
            }
        }

        /// <summary>
        /// Backing fields for the public flags; AddNewExperiment copies their current values onto
        /// each view it creates, so views added later match views already shown.
        /// </summary>
        bool allowActiveStateChange;
        /// <summary>
        /// The experiment whose view holds focus, or invalidExperiment when none does; the first
        /// experiment added while it is the sentinel takes focus, and RemoveExperiment moves it on.
        /// </summary>
        ExperimentIdentifier experimentWithFocus;

        bool showMinimizeButton;
        bool showInfoButton;
        bool labelVisibility;

        /// <summary>
        /// One SvgWellPanels instance handed to every ExperimentWellView created here.
        /// </summary>
        SvgWellPanels svgPanels;

        private IContainer components;
        private Panel panel;

        /// <summary>
        /// One entry per displayed view, in the order the views were added; RemoveExperiment picks
        /// the first entry's first experiment as the new focus.
        /// </summary>
        List<MultiExperimentWellView> experimentWellViews = new List<MultiExperimentWellView>();

        /// <summary>
        /// Sentinel meaning no experiment has focus; it is compared with experimentWithFocus
        /// wherever focus may need to be assigned.
        /// </summary>
        readonly ExperimentIdentifier invalidExperiment = new ExperimentIdentifier(Guid.Empty, -1, 0);

        #region Public Properties

        /// <summary>
        /// The settings associated with this control.
        /// </summary>
        public AnalyzerSettingsCollection Settings { get; set; }

        /// <summary>
        /// Determines whether the minimize button of the control should be visible or not.
        /// </summary>
        public bool ShowMinimizeButton
        {
            get { return showMinimizeButton; }
            // Setting this or ShowInfoButton calls UpdateButtons for the views already shown;
            // views created afterwards read the stored field.
            set
            {
                showMinimizeButton = value;
                UpdateButtons();
            }
        }

        /// <summary>
        /// Determines whether the info button of the control should be visible or not.
        /// </summary>
        public bool ShowInfoButton
        {
            get { return showInfoButton; }
            set
            {
                showInfoButton = value;
                UpdateButtons();
            }
        }

        /// <summary>
        /// Determines whether the user can change the experiment's wells focus or not.
        /// </summary>
        public bool AllowActiveStateChange
        {
            get { return allowActiveStateChange; }
            // The new value reaches every existing view at once and is copied onto views created
            // later in AddNewExperiment.
            set
            {
                allowActiveStateChange = value;
                foreach (var view in experimentWellViews.Select(x => x.View))
                {
                    view.AllowActiveStateChange = value;
                }
            }
        }

        /// <summary>
        /// Determines whether the labels attached to well are visible or not.
        /// </summary>
        public bool LabelVisibility
        {
            get { return labelVisibility; }
            // Also reapplied by AddWellsToExperiment after a shared view's wells are rebuilt.
            set
            {
                labelVisibility = value;
                foreach (var view in experimentWellViews.Select(x => x.View))
                {
                    view.SetLabelVisibility(value);
                }
            }
        }

        /// <summary>
        /// The size of a well panel.
        /// </summary>
        public int WellSize { get; set; }

        /// <summary>
        /// The currently focused well.
        /// </summary>
        public WellIdentifier CurrentWell
        {
            // When the focused experiment is in no group, the sentinel case included, a
            // WellIdentifier with Guid.Empty and -1 is returned instead of calling GetView, which
            // would fail on a missing group.
            get
            {
                return experimentWellViews.Any(x => x.Experiments.ContainsKey(experimentWithFocus)) ?
                    GetView(experimentWithFocus).CurrentWell : new WellIdentifier(Guid.Empty, -1);
            }
        }

        /// <summary>
        /// The currently focused experiment.
        /// </summary>
        public ExperimentIdentifier CurrentExperiment { get => experimentWithFocus; }
        #endregion

        #region Public Events
        /// <summary>
        /// Fired when a well was clicked.
        /// </summary>
        public event EventHandler<ExperimentWellView.WellClickedEventArgs> EvtWellClicked;

        /// <summary>
        /// Fired when the active state of a well changed.
        /// </summary>
        public event EventHandler<ExperimentWellView.WellActiveStateChangedEventArgs> EvtWellActiveStateChanged;

        /// <summary>
        /// Fired when an <see cref="ExperimentWellView"/> requests to show experiment info.
        /// </summary>
        public event EventHandler<ExperimentWellView.ExperimentInfoEventArgs> EvtShowExperimentInfo;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public ExperimentWellOverview()
        {
            // WellSize is set before Initialize because Initialize may already add experiments
            // with it; each view takes the size when it is created, so a later change affects only
            // views created afterwards.
            WellSize = 40;
            InitializeComponent();

            Initialize();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settings"><see cref="AnalyzerSettingsCollection"/>, which describes the experiments, this view should provide.</param>
        public ExperimentWellOverview(AnalyzerSettingsCollection settings)
        {
            // Settings must be assigned before Initialize, which subscribes to its events and adds
            // the experiments it already holds.
            WellSize = 40;
            Settings = settings;
            InitializeComponent();

            Initialize();
        }

        /// <summary>
        /// Runs from both constructors. The sentinel focus and the flags are set before any
        /// experiment is added, so the first added experiment takes focus and each new view
        /// inherits the flags; with the parameterless constructor Settings is null and nothing is
        /// subscribed or added.
        /// </summary>
        private void Initialize()
        {
            svgPanels = new SvgWellPanels();
            panel.AutoScroll = true;
            experimentWithFocus = invalidExperiment;
            ShowMinimizeButton = true;
            LabelVisibility = true;

            if (Settings != null)
            {
                Settings.EvtExperimentAdded += OnExperimentAdded;
                Settings.EvtExperimentRemoved += OnExperimentRemoved;
                Settings.EvtReset += OnExperimentsCleared;

                // Experiments with no wells are skipped inside AddExperiment.
                foreach (var exp in Settings.Keys)
                {
                    AddExperiment(Settings[exp].FileNameInfos.ExperimentName, exp, Settings[exp].Wells, WellSize);
                }
            }
        }

        private MultiExperimentWellView GetMultiView(ExperimentIdentifier exp)
        {
            // Returns the first group listing exp, or null when none does.
            return experimentWellViews.Find(x => x.Experiments.ContainsKey(exp));
        }

        private ExperimentWellView GetView(ExperimentIdentifier exp)
        {
            // Throws NullReferenceException when exp is in no group, which is why callers test
            // membership first.
            return GetMultiView(exp).View;
        }

        private void OnExperimentsCleared(object sender, EventArgs e)
        {
            // The reset is posted to the UI thread and this handler returns without waiting for
            // it.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Clear));
                return;
            }
            Clear();
        }

        private void OnExperimentRemoved(object sender, AnalyzerSettingsCollection.ExperimentRemovedEventArgs e)
        {
            if (InvokeRequired)
            {
                // The identifier travels as a BeginInvoke argument so RemoveExperiment runs on the
                // UI thread with it.
                BeginInvoke(new Action<ExperimentIdentifier>(RemoveExperiment), e.Experiment);
                return;
            }
            RemoveExperiment(e.Experiment);
        }

        private void OnExperimentAdded(object sender, AnalyzerSettingsCollection.ExperimentAddEventArgs e)
        {
            // Settings is read on the raising thread; only the control work inside AddExperiment
            // is moved to the UI thread.
            string expLabel = Settings[e.Experiment].FileNameInfos.ExperimentName;
            AddExperiment(expLabel, e.Experiment, Settings[e.Experiment].Wells, WellSize);
        }

        /// <summary>
        /// Entry point for every addition. An experiment sharing its base with an existing group is
        /// merged into it, replacing its well list if already there; otherwise it gets a new view
        /// unless a group already lists it. Example: with group {A} and a new B where
        /// HasEqualBase(A, B) holds, B's wells join A's view; if it fails, B gets its own view.
        /// </summary>
        private void AddExperiment(string label, ExperimentIdentifier compID, List<WellIdentifier> wells, int wellSize)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateAddExperiment(AddExperiment), label, compID, wells, wellSize);
                return;
            }
            // An experiment without wells gets no view, so it is never tracked or focused.
            if (wells.Count == 0)
            {
                return;
            }
            // Layout is suspended so the panel lays out once after the views or wells change.
            panel.SuspendLayout();

            if (experimentWellViews.Any(x => x.IsBaseExperiment(compID)))
            {
                AddExperimentToBaseExperiment(compID, wells);
            }
            else if (!experimentWellViews.Any(x => x.Experiments.ContainsKey(compID)))
            {
                AddNewExperiment(label, compID, wells, wellSize);
            }
            panel.ResumeLayout();
        }

        /// <summary>
        /// Builds a view whose wells all map to compID with their plate labels, copies the
        /// control-wide flags onto it, hooks its three events and registers it as a new
        /// single-experiment group.
        /// </summary>
        private void AddNewExperiment(string label, ExperimentIdentifier compID, List<WellIdentifier> wells, int wellSize)
        {
            ExperimentWellView experimentWellView = new ExperimentWellView(wellSize, svgPanels, label);

            // Each well's ID must index an entry of Settings[compID].Plate.Wells to obtain its
            // label.
            experimentWellView.SetWells(wells.ToDictionary(x => x, x => new Tuple<ExperimentIdentifier, string>(compID, Settings[compID].Plate.Wells[x.ID].Label)));

            experimentWellView.Dock = DockStyle.Top;
            experimentWellView.SetMinimizeButtonVisibility(ShowMinimizeButton);
            experimentWellView.SetInfoButtonVisibility(ShowInfoButton);
            experimentWellView.SetLabelVisibility(LabelVisibility);
            experimentWellView.AllowActiveStateChange = AllowActiveStateChange;
            experimentWellView.EvtWellActiveStateChanged += OnWellActiveStateChanged;
            experimentWellView.EvtWellClicked += OnWellClicked;
            experimentWellView.EvtShowExperimentInfo += OnShowExperimentInfo;

            MultiExperimentWellView newMultiView = new MultiExperimentWellView();
            newMultiView.View = experimentWellView;
            newMultiView.Experiments = new Dictionary<ExperimentIdentifier, List<WellIdentifier>>();
            newMultiView.Experiments.Add(compID, wells);

            experimentWellViews.Add(newMultiView);
            panel.Controls.Add(experimentWellView);
            // Child index 0 puts the new view at the front of the z-order; WinForms docks from the
            // back, so among Top-docked views the newest ends up below the earlier ones.
            panel.Controls.SetChildIndex(experimentWellView, 0);

            // Only an experiment added while nothing has focus takes it.
            if (experimentWithFocus == invalidExperiment)
            {
                experimentWithFocus = compID;
                GetView(experimentWithFocus).SetDefaultFocus();
            }
        }

        private void OnShowExperimentInfo(object sender, ExperimentWellView.ExperimentInfoEventArgs e)
        {
            // Passes the original view as sender, unlike the other forwarded events, which use
            // this control.
            EvtShowExperimentInfo?.Invoke(sender, e);
        }

        private void AddExperimentToBaseExperiment(ExperimentIdentifier compID, List<WellIdentifier> wells)
        {
            // Focus goes to compID only when nothing had focus before the merge.
            AddWellsToExperiment(compID, wells);
            if (experimentWithFocus == invalidExperiment)
            {
                experimentWithFocus = compID;
                GetView(experimentWithFocus).SetDefaultFocus();
            }
        }

        /// <summary>
        /// Rebuilds a shared view: the states of all wells shown before are recorded, the map is
        /// rebuilt from every experiment of the group, SetWells replaces the view's wells, and
        /// recorded states are written back. Example: if W1 was Focused and any experiment still
        /// lists it, it is Focused again; a well dropped from compID and listed by no other
        /// experiment loses its state.
        /// </summary>
        private void AddWellsToExperiment(ExperimentIdentifier compID, List<WellIdentifier> wells)
        {
            // The group is found by shared base, not by membership, so compID need not already be
            // a key.
            MultiExperimentWellView multiView = experimentWellViews.Find(x => x.IsBaseExperiment(compID));
            ExperimentWellView experimentWellView = multiView.View;

            // Distinct because a well listed by several experiments appears once in the view and
            // needs one saved state.
            var states = multiView.Experiments.SelectMany(x => x.Value).Distinct().ToDictionary(x => x, x => experimentWellView.GetState(x));
            var newWells = new Dictionary<WellIdentifier, Tuple<ExperimentIdentifier, string>>();
            // This is assigned before the entries are collected, so the rebuilt map uses the
            // current well list of compID.
            multiView.Experiments[compID] = wells;
            // The rebuilt map starts from every experiment in this view. A well listed by more
            // than one experiment keeps its first owner.
            foreach (var exp in multiView.Experiments.Keys)
            {
                foreach (var well in multiView.Experiments[exp])
                {
                    if (!newWells.ContainsKey(well))
                    {
                        newWells.Add(well, new Tuple<ExperimentIdentifier, string>(exp, Settings[exp].Plate.Wells[well.ID].Label));
                    }
                }
            }

            experimentWellView.SetWells(newWells);
            // States are restored after SetWells only for wells still in the new map, and only
            // where the view now reports a different state.
            foreach (var key in states.Keys)
            {
                if (newWells.ContainsKey(key) && experimentWellView.GetState(key) != states[key])
                {
                    experimentWellView.SetState(key, states[key]);
                }
            }
            // Label visibility is reapplied after the wells are replaced.
            experimentWellView.SetLabelVisibility(LabelVisibility);
        }

        /// <summary>
        /// Set the wells, which should be represented by this view model.
        /// </summary>
        /// <param name="wells">List<![CDATA[<WellIdentifier>]]>, which wells should be available for the given ExperimentIdentifier (exp).</param>
        public void SetWells(ExperimentIdentifier exp, List<WellIdentifier> wells)
        {
            // An experiment in no group is ignored here, so this method never creates a view; the
            // focused experiment's view is refocused after its wells change.
            if (experimentWellViews.Any(x => x.Experiments.ContainsKey(exp)))
            {
                AddWellsToExperiment(exp, wells);
            }

            if (experimentWithFocus == exp)
            {
                GetView(exp).SetDefaultFocus();
            }
        }

        /// <summary>
        /// Remove the <see cref="ExperimentWellView"/> for experiment <paramref name="compID"/>.
        /// </summary>
        /// <param name="compID">The <see cref="ExperimentIdentifier"/> of the experiment, which shall be removed.</param>
        public void RemoveExperiment(ExperimentIdentifier compID)
        {
            // Unknown identifiers are ignored.
            if (experimentWellViews.Any(x => x.Experiments.ContainsKey(compID)))
            {
                var view = GetMultiView(compID);
                // A group holding only this experiment loses its whole view: it is taken off the
                // panel, cleared and dropped from the list.
                if (view.Experiments.Count == 1)
                {
                    panel.Controls.Remove(view.View);
                    view.View.Clear();
                    experimentWellViews.Remove(view);

                    // Focus moves to the first key of the first remaining group, or to the
                    // sentinel when no group is left; an unfocused removal leaves focus alone.
                    if (experimentWithFocus == compID)
                    {
                        if (experimentWellViews.Count > 0)
                        {
                            experimentWithFocus = experimentWellViews[0].Experiments.Keys.First();
                            GetView(experimentWithFocus).SetDefaultFocus();
                        }
                        else
                        {
                            experimentWithFocus = invalidExperiment;
                        }
                    }
                }
                else
                {
                    // In a shared view, only this experiment's wells that no other experiment of
                    // the view lists are removed and the view is resized. If this experiment had
                    // focus, focus moves to the first remaining experiment of the view.
                    foreach (var well in view.Experiments[compID])
                    {
                        if (!view.Experiments.Any(x => !x.Key.Equals(compID) && x.Value.Contains(well)))
                        {
                            view.View.RemoveWell(well);
                        }
                    }
                    view.View.AdjustSize();
                    // The key is removed only after the well loop, which reads this experiment's
                    // list and compares it with the others.
                    view.Experiments.Remove(compID);

                    if (experimentWithFocus == compID)
                    {
                        experimentWithFocus = view.Experiments.Keys.First();
                        view.View.SetDefaultFocus();
                    }
                }
            }
        }

        /// <summary>
        /// Clear all data and delete all <see cref="ExperimentWellView"/> classes, which in turn are associated with <see cref="WellPanel"/>(s).
        /// </summary>
        public void Clear()
        {
            // The identifiers are copied into a list first because RemoveExperiment changes
            // experimentWellViews and the groups' dictionaries while this loop runs;
            // OnExperimentsCleared posts this method to the UI thread.
            foreach (var id in experimentWellViews.SelectMany(x => x.Experiments.Keys.ToList()).ToList())
            {
                RemoveExperiment(id);
            }
        }

        /// <summary>
        /// Initialize the control with information from the settings.
        /// </summary>
        public void PopulateFromSettings()
        {
            // Settings must be non-null here; experiments already shown are merged into their
            // matching group or skipped by AddExperiment rather than given a second view.
            foreach (ExperimentIdentifier exp in Settings.Keys)
            {
                AddExperiment(Settings[exp].FileNameInfos.ExperimentName, exp, Settings[exp].Wells, WellSize);
            }
        }

        /// <summary>
        /// Set the activitiy <see cref="Bitmap"/> for the <see cref="ExperimentWellView.WellPanel"/> of the experiment identified by the <see cref="ExperimentIdentifier"/> parameter.
        /// </summary>
        /// <param name="experiment">The <see cref="ExperimentIdentifier"/>, which shall be changed.</param>
        /// <param name="wellID">The <see cref="WellIdentifier"/> of the <see cref="ExperimentWellView.WellPanel"/>, which shall be changed.</param>
        /// <param name="singleWellStateBitmap">The new activity <see cref="Bitmap"/> to be used for the updated well.</param>
        public void SetActivityMap(ExperimentIdentifier experiment, WellIdentifier wellID, Bitmap singleWellStateBitmap)
        {
            if (InvokeRequired)
            {
                // Posted to the UI thread without waiting for the bitmap to be applied.
                BeginInvoke(new DelegateSetActivityMap(SetActivityMap), experiment, wellID, singleWellStateBitmap);
                return;
            }

            // Bitmaps for experiments in no group are dropped.
            if (experimentWellViews.Any(x => x.Experiments.ContainsKey(experiment)))
            {
                GetView(experiment).SetActivityMap(wellID, singleWellStateBitmap);
            }
        }

        /// <summary>
        /// Return the size of the activity map images.
        /// </summary>
        public int GetActivityMapSize()
        {
            // Reads the first view only; returns 0 when no view exists.
            if (experimentWellViews.Count > 0)
            {
                return experimentWellViews[0].View.GetActivityMapSize();
            }

            return 0;
        }

        /// <summary>
        /// Delete all <see cref="Bitmap"/> activity map images.
        /// </summary>
        public void ClearActivityMaps()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new DelegateClearActivityMap(ClearActivityMaps));
                return;
            }
            foreach (var view in experimentWellViews.Select(x => x.View))
            {
                view.ClearAllActivityMaps();
            }
        }

        private void OnWellClicked(object sender, ExperimentWellView.WellClickedEventArgs e)
        {
            HandleWellClick(e.ExperimentIdentifier, e.WellID);
        }

        private void HandleWellClick(ExperimentIdentifier experiment, WellIdentifier well)
        {
            // Every view not showing the clicked experiment gets SetState(Active) as a whole, and
            // the clicked experiment becomes the focus; both user clicks and SelectWell end here.
            foreach (var multiView in experimentWellViews)
            {
                if (!multiView.Experiments.ContainsKey(experiment))
                {
                    multiView.View.SetState(WellPanel.enState.Active);
                }
                else
                {
                    experimentWithFocus = experiment;
                }
            }
            // Raised with this control as sender even when the experiment is in no group, in which
            // case focus is left unchanged.
            EvtWellClicked?.Invoke(this, new ExperimentWellView.WellClickedEventArgs(well, experiment));
        }

        private void OnWellActiveStateChanged(object sender, ExperimentWellView.WellActiveStateChangedEventArgs e)
        {
            // Re-raised with this control as sender and the view's arguments.
            EvtWellActiveStateChanged?.Invoke(this, e);
        }

        private void UpdateButtons()
        {
            // Both flags are applied together, whichever property changed.
            foreach (var view in experimentWellViews.Select(x => x.View))
            {
                view.SetMinimizeButtonVisibility(ShowMinimizeButton);
                view.SetInfoButtonVisibility(ShowInfoButton);
            }
        }

        /// <summary>
        /// Get the state of teh <see cref="ExperimentWellView.WellPanel"/> of a specific experiment.
        /// </summary>
        public WellPanel.enState GetState(ExperimentIdentifier experiment, WellIdentifier wellID)
        {
            // The experiment must be shown; see GetView.
            return GetView(experiment).GetState(wellID);
        }

        /// <summary>
        /// Utility method called upon session closure.
        /// </summary>
        public void Finish()
        {
            if (Settings != null)
            {
                // Detaches the three handlers Initialize attached, so the collection stops calling
                // into this control.
                Settings.EvtExperimentAdded -= OnExperimentAdded;
                Settings.EvtExperimentRemoved -= OnExperimentRemoved;
                Settings.EvtReset -= OnExperimentsCleared;
            }
        }

        /// <summary>
        /// Select the <see cref="ExperimentWellView.WellPanel"/> of a certain experiment and well.
        /// </summary>
        public void SelectWell(ExperimentIdentifier experiment, WellIdentifier well)
        {
            if (experimentWellViews.Any(x => x.Experiments.ContainsKey(experiment)))
            {
                var view = GetView(experiment);
                // The view is set Active as a whole before the given well is set Focused;
                // HandleWellClick then updates the other views and focus and raises EvtWellClicked
                // as if the well had been clicked.
                view.SetState(WellPanel.enState.Active);
                view.SetState(well, WellPanel.enState.Focused);
                HandleWellClick(experiment, well);
            }
        }

        internal void SetWellStateColor(ExperimentIdentifier exp, List<WellIdentifier> wells, WellPanel.WellPanelBitmapSet bitmapSet)
        {
            if (InvokeRequired)
            {
                // Posted without waiting, like the other update methods.
                BeginInvoke(new DelegateSetWellStateColor(SetWellStateColor), exp, wells, bitmapSet);
                return;
            }

            if (experimentWellViews.Any(x => x.Experiments.ContainsKey(exp)))
            {
                GetView(exp).SetWellStateColor(wells, bitmapSet);
            }
        }

        internal void SetWellToolTip(ExperimentIdentifier exp, WellIdentifier well, string toolTipString)
        {
            if (InvokeRequired)
            {
                // Unlike the other update methods this uses Invoke, so a caller on another thread
                // blocks until the tooltip has been set.
                Invoke(new DelegateSetWellTooltip(SetWellToolTip), exp, well, toolTipString);
                return;
            }

            if (experimentWellViews.Any(x => x.Experiments.ContainsKey(exp)))
            {
                GetView(exp).SetWellToolTip(well, toolTipString);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the components container when disposing; child controls, the panel and its
            // views included, are disposed by the base Control.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the panel that fills the control and holds every view; its AutoScroll is turned
        /// on later in Initialize.
        /// </summary>
        private void InitializeComponent()
        {
            panel = new Panel();
            SuspendLayout();
            panel.Dock = DockStyle.Fill;
            panel.Location = new Point(0, 0);
            panel.Name = "panel";
            panel.Size = new Size(414, 489);
            panel.TabIndex = 0;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(panel);
            Name = "ExperimentWellOverviewTest";
            Size = new Size(414, 489);
            ResumeLayout(false);
        }

        #region Delegates
        /// <summary>
        /// Signatures used to marshal calls to the UI thread with BeginInvoke or Invoke; each
        /// matches the method that re-posts itself with it.
        /// </summary>
        private delegate void DelegateAddExperiment(string label, ExperimentIdentifier compID, List<WellIdentifier> wells, int wellSize);
        private delegate void DelegateClearActivityMap();
        private delegate void DelegateSetActivityMap(ExperimentIdentifier experiment, WellIdentifier wellID, System.Drawing.Bitmap singleWellStateBitmap);
        private delegate void DelegateSetWellStateColor(ExperimentIdentifier exp, List<WellIdentifier> wells, WellPanel.WellPanelBitmapSet bitmapSet);
        private delegate void DelegateSetWellTooltip(ExperimentIdentifier exp, WellIdentifier well, string toolTipString);
        #endregion
    }
}
