/*
 * Shows every experiment's wells in a user control and decorates them according to the parameter
 * picked in a bottom tool strip: well labels with triggered-analysis greying, per-channel activity
 * bitmaps, or per-well active/inactive state for the chosen dose label. Updates come from
 * ResultsCompound events, from the two combo boxes and from public calls such as SetWells, and
 * several of these entry points re-post themselves through BeginInvoke when called off the UI
 * thread. Bitmaps made by OverviewBitmapTool come back through its EvtNewBitmap event and are
 * placed into the experiment held in the shared processingExperiment field. For that reason every
 * loop that requests bitmaps sets that field, and the tool's plate layout, before asking for them.
 * Four bitmap sets, one per well state, are built once in the constructor and reused for all well
 * colouring.
 */
namespace Branelor.Multiwell.GUI
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Linq;
  using System.Windows.Forms;

  using Branelor.Multiwell.GUI.SettingsDialogs;
  using Branelor.Multiwell.GUI.Utils;
  using Branelor.Multiwell.Results;
  using Branelor.Multiwell.Settings;
  using Branelor.Multiwell.Utilities;
  using Branelor.Tools;
  using GalmeNex;

  #endregion

  public class ExperimentOverviewDisplay : UserControl
  {
    #region Definitions

    /// <summary>
    /// Delegate types used only to hand the matching method back to the UI thread through
    /// BeginInvoke.
    /// </summary>
    private delegate void DelegateRefresh();
    private delegate void DelegateSetEnabled( bool enable );
    private delegate void DelegateSetParameter( ExperimentOverviewDisplay.enParameter parameter );
    private delegate void DelegateSetWells( ExperimentIdentifier exp, List<WellIdentifier> wells );
    private delegate void DelegateUpdateDilutionSeries( DilutionSeries newSeries );

    /// <summary>
    /// Display modes. GetCurrentParameter and SetParameter map them to combo indices 0, 1 and 2
    /// with explicit switches, not by the enum's numeric value.
    /// </summary>
    private enum enParameter
    {
      WellLabels,
      ActiveChannels,
      ActiveWell
    }

    /// <summary>
    /// Colouring states for a well. GetWellState yields only the first three; Disabled is used only
    /// by MakeTriggeredAnalysisBackground.
    /// </summary>
    private enum enWellState
    {
      Unknown,
      Active,
      Inactive,
      Disabled
    }

    #endregion

    #region Fields

    private readonly AnalyzerSettingsCollection settings;
    private readonly ResultsCompound results;
    /// <summary>
    /// Replaced whenever UpdateDilutionSeries runs; its labels fill the dose combo box.
    /// </summary>
    private DilutionSeries series;
    private ExperimentWellOverview experimentView;
    private OverviewBitmapTool bitmapCreator;
    /// <summary>
    /// Dose label whose results are shown. It is set from the dose combo's text, or falls back to
    /// DilutionSeries.ControlLabel when the series no longer contains it.
    /// </summary>
    private string currentDose;
    /// <summary>
    /// Experiment that OnNewBitmap attaches incoming bitmaps to. Each loop sets it just before
    /// requesting bitmaps for that experiment's wells.
    /// </summary>
    private ExperimentIdentifier processingExperiment;
    /// <summary>
    /// Written only by the parameter combo's SelectedIndexChanged handler; everything else reads
    /// it.
    /// </summary>
    private ExperimentOverviewDisplay.enParameter currentParameter;
    /// <summary>
    /// Shared SVG templates. CreateWellPanelBitmapSet recolours them temporarily and then restores
    /// them, so every set starts from the same template colours.
    /// </summary>
    private SvgWellPanels svgPanels;
    /// <summary>
    /// One bitmap set per enWellState, filled in the constructor; all well colouring looks its set
    /// up here.
    /// </summary>
    private Dictionary<ExperimentOverviewDisplay.enWellState, WellPanel.WellPanelBitmapSet> wellStateBitmaps = new Dictionary<ExperimentOverviewDisplay.enWellState, WellPanel.WellPanelBitmapSet>();

    private IContainer components;
    private ToolStrip toolStrip1;
    private ToolStripLabel toolStripLabelParameter;
    private ToolStripComboBox toolStripComboBoxParameter;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripLabel toolStripLabelDose;
    private ToolStripComboBox toolStripComboBoxDose;
    private Panel panel;

    #endregion

    #region Constructors and Init
    public ExperimentOverviewDisplay( AnalyzerSettingsCollection settings, ResultsCompound results, DilutionSeries series )
    {
      this.settings = settings;
      this.results = results;
      // The control subscribes to the results events here and holds the shared results instance;
      // Dispose does not unsubscribe.
      this.results.EvtResultsChanged += this.OnResultsChanged;
      this.results.EvtResultsReset += this.OnResultsReset;
      this.results.EvtSelectedChannelChanged += this.OnSelectedChannelsChanged;
      this.results.EvtDilutionSeriesChanged += this.OnDilutionSeriesChanged;

      this.series = series;
      this.svgPanels = new SvgWellPanels();

      // Runs before the code below so that panel and the combo boxes exist when they are used.
      this.InitializeComponent();

      // Control to display the experiment wells.
      this.experimentView = new ExperimentWellOverview( settings );
      this.experimentView.AllowActiveStateChange = false;
      this.experimentView.Dock = DockStyle.Fill;
      this.experimentView.AutoScroll = true;
      this.experimentView.ShowInfoButton = true;
      this.experimentView.EvtWellClicked += this.OnWellClicked;
      this.experimentView.EvtShowExperimentInfo += this.OnShowExperimentInfo;
      this.panel.Controls.Add( this.experimentView );

      // Make the bitmaps.
      this.bitmapCreator = new OverviewBitmapTool( settings.Application );
      // The plate starts with an undefined layout; each experiment's own layout is loaded into it
      // before that experiment's bitmaps are made.
      this.bitmapCreator.Settings.Plate = new InfoPlate();
      this.bitmapCreator.Settings.Plate.Initialize( InfoPlate.enPlateLayout.Undefined );
      this.bitmapCreator.Settings.BitmapSize = new Size( 34, 34 );
      this.bitmapCreator.Settings.ActiveColor = Color.FromArgb( 255, 57, 181, 74 );
      this.bitmapCreator.Settings.InactiveColor = Color.Red;
      this.bitmapCreator.EvtNewBitmap += this.OnNewBitmap;

      // create wellstate bitmaps
      Size size = this.bitmapCreator.Settings.BitmapSize;
      this.wellStateBitmaps.Add( ExperimentOverviewDisplay.enWellState.Unknown, this.CreateOriginalBitmapSet( size ) );
      // Active uses green (57,181,74), with its brightened mouse-over colour (74,235,96) as the
      // focus colour.
      this.wellStateBitmaps.Add(
        ExperimentOverviewDisplay.enWellState.Active,
        this.CreateWellPanelBitmapSet( this.bitmapCreator.Settings.ActiveColor, this.GetMouseOverColor( this.bitmapCreator.Settings.ActiveColor ), size ) );
      // Inactive uses a light red (240,80,80) as the active colour and pure red as the focus
      // colour.
      this.wellStateBitmaps.Add(
        ExperimentOverviewDisplay.enWellState.Inactive,
        this.CreateWellPanelBitmapSet( Color.FromArgb( 255, 240, 80, 80 ), this.bitmapCreator.Settings.InactiveColor, size ) );
      this.wellStateBitmaps.Add(
        ExperimentOverviewDisplay.enWellState.Disabled,
        this.CreateWellPanelBitmapSet( Color.FromArgb( 255, 180, 180, 180 ), Color.FromArgb( 255, 200, 200, 200 ), size ) );

      // Selection for what to display.
      this.toolStripComboBoxParameter.SelectedIndex = 0;

      // Doses.
      foreach( string labelDilution in series.GetLabels() )
      {
        this.toolStripComboBoxDose.Items.Add( labelDilution );
      }
      // This also raises the dose handler, which needs the series to give at least one label; the
      // handler's currentDose is then overwritten below with the control label.
      this.toolStripComboBoxDose.SelectedIndex = 0;

      this.currentDose = DilutionSeries.ControlLabel;
    }

    /// <summary>
    /// Opens a non-modal info dialog only when the clicked experiment is in settings. For a
    /// multiplex plate it passes every settings entry sharing the same ExperimentGuid and ID, each
    /// cast to MultiwellSettings, so the dialog covers all of them.
    /// </summary>
    private void OnShowExperimentInfo( object sender, ExperimentWellView.ExperimentInfoEventArgs e )
    {
      if( this.settings.ContainsKey( e.ExperimentIdentifier ) )
      {
        AnalyzerExperimentInfoDlg infoDlg;
        if( this.settings[e.ExperimentIdentifier].Plate.IsMultiplexPlate() )
        {
          infoDlg = new AnalyzerExperimentInfoDlg( this.settings.Where( x => x.Key.ExperimentGuid == e.ExperimentIdentifier.ExperimentGuid && x.Key.ID == e.ExperimentIdentifier.ID ).Select( x => (MultiwellSettings)x.Value ).ToList(), true );
        }
        else
        {
          infoDlg = new AnalyzerExperimentInfoDlg( this.settings[e.ExperimentIdentifier], true );
        }
        infoDlg.Text = "Experiment Info " + this.settings[e.ExperimentIdentifier].FileNameInfos.ExperimentName;
        infoDlg.Show();
      }
    }
    #endregion

    #region Properties
    public ExperimentIdentifier CurrentExperiment
    {
      get
      {
        return this.experimentView.CurrentExperiment;
      }
    }

    public WellIdentifier CurrentWell
    {
      get
      {
        return this.experimentView.CurrentWell;
      }
    }
    #endregion

    #region Overrides of UserControl

    /// <summary>
    /// Disposes the designer container, the well view and the bitmap tool, then lets the base class
    /// finish.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        this.components?.Dispose();
        this.experimentView?.Dispose();
        this.bitmapCreator?.Dispose();
      }
      base.Dispose( disposing );
    }

    #endregion

    /// <summary>
    /// Rebuilds the dose list from the results' current series, which keeps currentDose if that
    /// label still exists.
    /// </summary>
    private void OnDilutionSeriesChanged( object sender, EventArgs e )
    {
      this.UpdateDilutionSeries( this.results.DilutionSeries );
    }

    /// <summary>
    /// Reacts only while per-channel bitmaps are shown. It finds the first experiment that owns the
    /// well, with First throwing when none does, and sets processingExperiment and the plate layout
    /// so the bitmap lands in the right experiment.
    /// </summary>
    private void OnSelectedChannelsChanged( object sender, ResultsCompound.SelectedChannelChangedEventArgs e )
    {
      if( this.currentParameter == ExperimentOverviewDisplay.enParameter.ActiveChannels )
      {
        this.processingExperiment = this.settings.Keys.First( x => this.settings[x].Wells.Contains( e.WellID ) );
        this.bitmapCreator.Settings.Plate.Initialize( this.settings[this.processingExperiment].Plate.PlateLayout );
        this.MakeActiveChannelBitmap( e.WellID );
      }
    }

    /// <summary>
    /// Returns to the label view. When results hold no doses, it swaps in a new numeric series
    /// built from the control label so the dose combo still has an entry.
    /// </summary>
    private void OnResultsReset( object sender, EventArgs e )
    {
      this.SetParameter( ExperimentOverviewDisplay.enParameter.WellLabels );
      if( this.results.Doses.Count > 0 )
      {
        this.UpdateDilutionSeries( this.results.DilutionSeries );
      }
      else
      {
        this.UpdateDilutionSeries( new DilutionSeries( DilutionSeries.ControlLabel, DilutionSeries.enSeriesType.Numeric ) );
      }
    }

    /// <summary>
    /// Only ActiveChannels changes lead to a redraw, and only for the one well named in the event;
    /// other inputs are ignored.
    /// </summary>
    private void OnResultsChanged( object sender, BaseResults.ResultsChangedEventArgs e )
    {
      switch( e.Parameter )
      {
        case Results.enResultsInput.ActiveChannels:
          this.RefreshBitmaps( e.WellID );
          break;
      }
    }

    private void OnNewBitmap( object sender, OverviewBitmapTool.BitmapEventArgs e )
    {
      // Turns the bitmap's well ID back into the WellIdentifier of processingExperiment. This only
      // works if that field still names the experiment the bitmap was requested for.
      WellIdentifier wi = this.settings[this.processingExperiment].Wells.Find( x => x.ID == e.WellID );
      this.experimentView.SetActivityMap( this.processingExperiment, wi, e.Bitmap );
    }

    private void OnWellClicked( object sender, ExperimentWellView.WellClickedEventArgs e )
    {
      this.EvtWellClicked?.Invoke( sender, e );
    }

    /// <summary>
    /// Replaces an experiment's wells, then redraws the whole overview for the current mode. Called
    /// off the UI thread, it queues itself and returns before the work is done.
    /// </summary>
    public void SetWells( ExperimentIdentifier exp, List<WellIdentifier> wells )
    {
      if( this.InvokeRequired )
      {
        ExperimentOverviewDisplay.DelegateSetWells del = this.SetWells;
        this.BeginInvoke( del, exp, wells );
      }
      else
      {
        this.experimentView.SetWells( exp, wells );
        // Hides labels only in ActiveChannels mode, matching what SetParameter does for each mode.
        this.experimentView.LabelVisibility = this.currentParameter != ExperimentOverviewDisplay.enParameter.ActiveChannels;
        this.ResetAllWellBackColors();
        this.RefreshBitmaps();
      }
    }

    public void Clear()
    {
      this.experimentView.Clear();
    }

    public void SelectWell( ExperimentIdentifier exp, WellIdentifier well )
    {
      this.experimentView.SelectWell( exp, well );
    }

    /// <summary>
    /// Raised with the well view's own sender and arguments each time a well is clicked.
    /// </summary>
    public event EventHandler<ExperimentWellView.WellClickedEventArgs> EvtWellClicked;

    public void SetActivityMap( ExperimentIdentifier experiment, WellIdentifier wellID, Bitmap singleWellStateBitmap )
    {
      this.experimentView.SetActivityMap( experiment, wellID, singleWellStateBitmap );
    }

    /// <summary>
    /// Rebuilds the dose combo. Setting SelectedIndex at the end fires the dose handler, which
    /// rereads currentDose from the combo text and refreshes. If FindStringExact finds nothing it
    /// returns -1, and the combo is left with no selection.
    /// </summary>
    private void UpdateDilutionSeries( DilutionSeries newSeries )
    {
      if( this.InvokeRequired )
      {
        ExperimentOverviewDisplay.DelegateUpdateDilutionSeries delegateUpdateDilutionSeries = this.UpdateDilutionSeries;
        this.BeginInvoke( delegateUpdateDilutionSeries, newSeries );
      }
      else
      {
        this.series = newSeries;
        this.toolStripComboBoxDose.Items.Clear();
        foreach( string labelDilution in this.series.GetLabels() )
        {
          this.toolStripComboBoxDose.Items.Add( labelDilution );
        }
        // Keeps the user's chosen dose across a series change when possible. For example, if the
        // current label is missing from the new series, the view moves back to the control label.
        if( !this.series.Contains( this.currentDose ) )
        {
          this.currentDose = DilutionSeries.ControlLabel;
        }
        this.toolStripComboBoxDose.SelectedIndex = this.toolStripComboBoxDose.FindStringExact( this.currentDose );
      }
    }

    /// <summary>
    /// Reads the mode from the combo first so currentParameter is already updated when SetParameter
    /// and any later refresh use it.
    /// </summary>
    private void OnToolStripComboBoxParameterSelectedIndexChanged( object sender, EventArgs e )
    {
      this.currentParameter = this.GetCurrentParameter();
      this.SetParameter( this.currentParameter );
    }

    /// <summary>
    /// Switches the whole display to a mode. When it is called directly, setting the combo's index
    /// raises the combo handler whenever the index changes, and that handler updates
    /// currentParameter and calls this method again with the same value.
    /// </summary>
    private void SetParameter( ExperimentOverviewDisplay.enParameter parameter )
    {
      if( this.InvokeRequired )
      {
        ExperimentOverviewDisplay.DelegateSetParameter del = this.SetParameter;
        this.BeginInvoke( del, parameter );
      }
      else
      {
        switch( parameter )
        {
          case ExperimentOverviewDisplay.enParameter.WellLabels:
            this.toolStripComboBoxParameter.SelectedIndex = 0;
            // Label mode removes channel bitmaps, shows labels and hides the dose controls, since
            // its greying uses every dose.
            this.experimentView.ClearActivityMaps();
            this.experimentView.LabelVisibility = true;
            this.SetDoseControlsEnabled( false );
            this.ResetAllWellBackColors();
            this.MakeTriggeredAnalysisBackground();
            this.MakeWellLabelToolTips();
            break;
          case ExperimentOverviewDisplay.enParameter.ActiveChannels:
            this.toolStripComboBoxParameter.SelectedIndex = 1;
            this.experimentView.LabelVisibility = false;
            this.SetDoseControlsEnabled( true );
            // The tool is told the mode before any bitmap request so the bitmaps it produces are
            // per-channel.
            this.bitmapCreator.SetCurrentParameter( OverviewBitmapTool.enParameter.ActiveChannels );
            this.ResetAllWellBackColors();
            this.MakeActiveChannelBitmaps();
            this.MakeWellLabelToolTips();
            break;
          case ExperimentOverviewDisplay.enParameter.ActiveWell:
            this.toolStripComboBoxParameter.SelectedIndex = 2;
            this.experimentView.LabelVisibility = true;
            this.SetDoseControlsEnabled( true );
            this.bitmapCreator.SetCurrentParameter( OverviewBitmapTool.enParameter.ActiveWell );
            // Clears each well's activity bitmap first; the state is then shown only through the
            // well panel colours.
            this.ResetAllWellBitmaps();
            this.MakeActiveWellBitmaps();
            this.MakeWellLabelToolTips();
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Shows or hides the separator, the dose label and the dose combo together.
    /// </summary>
    private void SetDoseControlsEnabled( bool enabled )
    {
      this.toolStripSeparator1.Visible = enabled;
      this.toolStripLabelDose.Visible = enabled;
      this.toolStripComboBoxDose.Visible = enabled;
    }

    /// <summary>
    /// Uses the displayed text, which is the selected label, as the new dose and redraws everything
    /// for the current mode.
    /// </summary>
    private void OnToolStripComboBoxDoseSelectedIndexChanged( object sender, EventArgs e )
    {
      this.currentDose = this.toolStripComboBoxDose.Text;
      this.RefreshBitmaps();
    }

    /// <summary>
    /// Indices follow the item order in InitializeComponent: 0 Well Labels, 1 Active Channels, 2
    /// Active Wells. Any other index, including -1, throws.
    /// </summary>
    private ExperimentOverviewDisplay.enParameter GetCurrentParameter()
    {
      int selectedIndex = this.toolStripComboBoxParameter.SelectedIndex;
      switch( this.toolStripComboBoxParameter.SelectedIndex )
      {
        case 0:
          return ExperimentOverviewDisplay.enParameter.WellLabels;
        case 1:
          return ExperimentOverviewDisplay.enParameter.ActiveChannels;
        case 2:
          return ExperimentOverviewDisplay.enParameter.ActiveWell;
        default:
          throw new ArgumentOutOfRangeException( nameof(selectedIndex), selectedIndex, null );
      }
    }

    /// <summary>
    /// For each experiment, applies the Unknown, Active and Inactive bitmap sets to the wells
    /// sorted into those states for the current dose.
    /// </summary>
    private void MakeActiveWellBitmaps()
    {
      foreach( ExperimentIdentifier exp in this.settings.Keys )
      {
        this.processingExperiment = exp;
        this.bitmapCreator.Settings.Plate.Initialize( this.settings[exp].Plate.PlateLayout );
        var wells = this.GetWellStates( exp );
        this.experimentView.SetWellStateColor( exp, wells[ExperimentOverviewDisplay.enWellState.Unknown], this.wellStateBitmaps[ExperimentOverviewDisplay.enWellState.Unknown] );
        this.experimentView.SetWellStateColor( exp, wells[ExperimentOverviewDisplay.enWellState.Active], this.wellStateBitmaps[ExperimentOverviewDisplay.enWellState.Active] );
        this.experimentView.SetWellStateColor( exp, wells[ExperimentOverviewDisplay.enWellState.Inactive], this.wellStateBitmaps[ExperimentOverviewDisplay.enWellState.Inactive] );
      }
    }

    /// <summary>
    /// All three keys are created up front, so the lookups in MakeActiveWellBitmaps never miss even
    /// when a state has no wells.
    /// </summary>
    private Dictionary<ExperimentOverviewDisplay.enWellState, List<WellIdentifier>> GetWellStates( ExperimentIdentifier exp )
    {
      var states = new Dictionary<ExperimentOverviewDisplay.enWellState, List<WellIdentifier>>();
      states.Add( ExperimentOverviewDisplay.enWellState.Unknown, new List<WellIdentifier>() );
      states.Add( ExperimentOverviewDisplay.enWellState.Active, new List<WellIdentifier>() );
      states.Add( ExperimentOverviewDisplay.enWellState.Inactive, new List<WellIdentifier>() );
      foreach( WellIdentifier well in this.settings[exp].Wells )
      {
        ExperimentOverviewDisplay.enWellState state = this.GetWellState( well );
        states[state].Add( well );
      }
      return states;
    }

    /// <summary>
    /// A well with no result for the current dose is Unknown; otherwise the results decide between
    /// Active and Inactive.
    /// </summary>
    private ExperimentOverviewDisplay.enWellState GetWellState( WellIdentifier well )
    {
      if( !this.results.Contains( this.currentDose, well ) )
      {
        return ExperimentOverviewDisplay.enWellState.Unknown;
      }
      else if( this.results.IsWellActive( this.currentDose, well ) )
      {
        return ExperimentOverviewDisplay.enWellState.Active;
      }
      else
      {
        return ExperimentOverviewDisplay.enWellState.Inactive;
      }
    }

    /// <summary>
    /// Makes one channel bitmap per well, experiment by experiment, loading each experiment's plate
    /// layout into the tool first.
    /// </summary>
    private void MakeActiveChannelBitmaps()
    {
      foreach( ExperimentIdentifier exp in this.settings.Keys )
      {
        this.processingExperiment = exp;
        this.bitmapCreator.Settings.Plate.Initialize( this.settings[exp].Plate.PlateLayout );
        foreach( WellIdentifier wellID in this.settings[exp].Wells )
        {
          this.MakeActiveChannelBitmap( wellID );
        }
      }
    }

    /// <summary>
    /// Builds a map of every channel recorded for the well at this dose to whether it is active.
    /// For example, channels 1, 2 and 3 with active list {2} give {1:false, 2:true, 3:false}.
    /// Selected channels default to an empty list when none are stored. A well without a result
    /// gets an empty channel bitmap instead.
    /// </summary>
    private void MakeActiveChannelBitmap( WellIdentifier well )
    {
      if( this.results.Contains( this.currentDose, well ) )
      {
        List<int> activeChannelIDs = this.results.GetActiveChannelIDs( this.currentDose, well );
        Dictionary<int, bool> dictChannelsActive = new Dictionary<int, bool>();
        foreach( int channelID in this.results.Doses[this.currentDose].Wells[well].Channels )
        {
          dictChannelsActive.Add( channelID, activeChannelIDs.Contains( channelID ) );
        }
        List<int> selectedChannels = new List<int>();
        if( this.results.SelectedChannels.ContainsKey( well ) )
        {
          selectedChannels = this.results.SelectedChannels[well];
        }
        this.bitmapCreator.ExtractActiveChannelBitmap( well.ID, dictChannelsActive, selectedChannels );
      }
      else
      {
        this.bitmapCreator.MakeEmptyBitmap( OverviewBitmapTool.enParameter.ActiveChannels, well.ID );
      }
    }

    private void MakeTriggeredAnalysisBackground()
    {
      // With triggered analysis disabled (timer-based) every well is usable, so no well is greyed out.
      if( this.settings.GetTriggeredAnalysis() == enAnalysisTriggerSource.Disabled )
      {
        return;
      }

      // A well counts as usable when at least one dose has one or more segments for it; all other
      // wells of the experiment get the Disabled set. For example, a well with 0 segments under
      // every dose is greyed out.
      foreach( ExperimentIdentifier exp in this.settings.Keys.ToList() )
      {
        this.processingExperiment = exp;
        this.bitmapCreator.Settings.Plate.Initialize( this.settings[exp].Plate.PlateLayout );
        List<WellIdentifier> disabledWells = new List<WellIdentifier>();
        foreach( WellIdentifier wellID in this.settings[exp].Wells )
        {
          bool wellHasTriggers = false;
          foreach( string dose in this.results.Doses.Keys )
          {
            if( this.results.Contains( dose, wellID ) )
            {
              if( this.results.Doses[dose].Wells[wellID].Segments.Count > 0 )
              {
                wellHasTriggers = true;
                break;
              }
            }
          }
          if( !wellHasTriggers )
          {
            disabledWells.Add( wellID );
          }
        }
        this.experimentView.SetWellStateColor( exp, disabledWells, this.wellStateBitmaps[ExperimentOverviewDisplay.enWellState.Disabled] );
      }
    }

    /// <summary>
    /// Tooltip text starts with the plate label of the well. With triggered analysis disabled, it
    /// adds one line per dose giving the dose time range duration. Otherwise it adds one line per
    /// dose giving the trigger count, or a warning when no dose has segments.
    /// </summary>
    private void MakeWellLabelToolTips()
    {
      try
      {
        foreach( ExperimentIdentifier exp in this.settings.Keys )
        {
          foreach( WellIdentifier wellID in this.settings[exp].Wells )
          {
            string strLabel = this.settings[exp].Plate.Wells[wellID.ID].Label;
            string toolTip = "Well " + strLabel + Environment.NewLine + Environment.NewLine;
            if( this.settings.GetTriggeredAnalysis() == enAnalysisTriggerSource.Disabled )
            {
              foreach( string dose in this.results.Doses.Keys )
              {
                if( this.results.Contains( dose, wellID ) )
                {
                  toolTip += dose + ": \t" + Branelor.Tools.Convert.Time( this.results.Doses[dose].Wells[wellID].DoseTimeRange.Duration ) + Environment.NewLine;
                }
              }
            }
            else
            {
              bool wellHasTriggers = false;
              // add trigger infos
              foreach( string dose in this.results.Doses.Keys )
              {
                if( this.results.Contains( dose, wellID ) && this.results.Doses[dose].Wells[wellID].Segments.Count > 0 )
                {
                  wellHasTriggers = true;
                  toolTip += dose + ": \t" + this.results.Doses[dose].Wells[wellID].Segments.Count.ToString() + " Triggers" + Environment.NewLine;
                }
              }
              if( !wellHasTriggers )
              {
                toolTip += "No suitable triggers found for triggered analysis!";
              }
            }
            this.experimentView.SetWellToolTip( exp, wellID, toolTip );
          }
        }
      }
      catch( Exception )
      {
        //ignore
      }
    }

    /// <summary>
    /// Full redraw for the current mode, used after wells or the dose change. In ActiveChannels and
    /// ActiveWell modes it redraws the wells without first resetting their colours or bitmaps.
    /// </summary>
    public void RefreshBitmaps()
    {
      if( this.InvokeRequired )
      {
        ExperimentOverviewDisplay.DelegateRefresh del = this.RefreshBitmaps;
        this.BeginInvoke( del );
      }
      else
      {
        switch( this.currentParameter )
        {
          case ExperimentOverviewDisplay.enParameter.WellLabels:
            this.ResetAllWellBackColors();
            this.MakeTriggeredAnalysisBackground();
            this.MakeWellLabelToolTips();
            break;
          case ExperimentOverviewDisplay.enParameter.ActiveChannels:
            this.MakeActiveChannelBitmaps();
            this.MakeWellLabelToolTips();
            break;
          case ExperimentOverviewDisplay.enParameter.ActiveWell:
            this.MakeActiveWellBitmaps();
            this.MakeWellLabelToolTips();
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
    }

    /// <summary>
    /// Redraws one well. It does nothing when no experiments are loaded, and First throws if no
    /// experiment owns the well. Label mode needs no per-well redraw.
    /// </summary>
    private void RefreshBitmaps( WellIdentifier well )
    {
      if( this.settings.Count == 0 )
      {
        return;
      }
      this.processingExperiment = this.settings.Keys.First( x => this.settings[x].Wells.Contains( well ) );
      switch( this.currentParameter )
      {
        case ExperimentOverviewDisplay.enParameter.ActiveChannels:
          this.bitmapCreator.Settings.Plate.Initialize( this.settings[this.processingExperiment].Plate.PlateLayout );
          this.MakeActiveChannelBitmap( well );
          break;
        case ExperimentOverviewDisplay.enParameter.ActiveWell:
          this.MakeActiveWellBitmap( well );
          break;
        case ExperimentOverviewDisplay.enParameter.WellLabels:
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Relies on processingExperiment having been set by the caller to the experiment that owns the
    /// well.
    /// </summary>
    private void MakeActiveWellBitmap( WellIdentifier well )
    {
      switch( this.GetWellState( well ) )
      {
        case ExperimentOverviewDisplay.enWellState.Unknown:
          this.experimentView.SetWellStateColor( this.processingExperiment, new List<WellIdentifier>{well}, this.wellStateBitmaps[ExperimentOverviewDisplay.enWellState.Unknown] );
          break;
        case ExperimentOverviewDisplay.enWellState.Active:
          this.experimentView.SetWellStateColor( this.processingExperiment, new List<WellIdentifier>{well}, this.wellStateBitmaps[ExperimentOverviewDisplay.enWellState.Active] );
          break;
        case ExperimentOverviewDisplay.enWellState.Inactive:
          this.experimentView.SetWellStateColor( this.processingExperiment, new List<WellIdentifier>{well}, this.wellStateBitmaps[ExperimentOverviewDisplay.enWellState.Inactive] );
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    /// <summary>
    /// Gives every well of every experiment the Unknown set, which comes from the unrecoloured
    /// templates, clearing earlier state or Disabled colouring.
    /// </summary>
    private void ResetAllWellBackColors()
    {
      foreach( ExperimentIdentifier exp in this.settings.Keys.ToList() )
      {
        this.experimentView.SetWellStateColor( exp, this.settings[exp].Wells, this.wellStateBitmaps[ExperimentOverviewDisplay.enWellState.Unknown] );
      }
    }

    /// <summary>
    /// Requests an empty ActiveWell bitmap for each well. processingExperiment is set per
    /// experiment so OnNewBitmap can place each one.
    /// </summary>
    private void ResetAllWellBitmaps()
    {
      foreach( ExperimentIdentifier exp in this.settings.Keys.ToList() )
      {
        this.processingExperiment = exp;
        foreach( WellIdentifier well in this.settings[exp].Wells )
        {
          this.bitmapCreator.MakeEmptyBitmap( OverviewBitmapTool.enParameter.ActiveWell, well.ID );
        }
      }
    }

    /// <summary>
    /// A size of 0 falls back to 100 pixels. The click colour is the active colour scaled by 0.9,
    /// so (57,181,74) becomes (51,162,66). Template colours are swapped in, rasterised, then
    /// swapped back in the same order so later calls start from the original templates.
    /// </summary>
    private WellPanel.WellPanelBitmapSet CreateWellPanelBitmapSet( Color activeColor, Color focusedColor, Size size )
    {
      var wellSet = new WellPanel.WellPanelBitmapSet();
      int width = size.Width == 0? 100 : size.Width;
      int height = size.Height == 0? 100 : size.Height;
      // set active color
      Color activeClickColor = Color.FromArgb( (int)(activeColor.R * 0.9), (int)(activeColor.G * 0.9), (int)(activeColor.B * 0.9) );
      Color activeMouseoverColor = this.GetMouseOverColor( activeColor );
      this.svgPanels.WellActive.ReplaceColor( Color.White, activeColor );
      this.svgPanels.WellFocusSelected.ReplaceColor( Color.FromArgb( 255, 179, 230, 255 ), focusedColor );
      this.svgPanels.WellMouseDown.ReplaceColor( Color.White, activeClickColor );
      this.svgPanels.WellMouseOver.ReplaceColor( Color.White, activeMouseoverColor );
      // create bitmaps
      wellSet.BitmapWellActive = this.svgPanels.WellActive.GetBitmap( width, height );
      wellSet.BitmapWellDeactivated = this.svgPanels.WellDeactivated.GetBitmap( width, height );
      wellSet.BitmapWellDisabled = this.svgPanels.WellDisabled.GetBitmap( width, height );
      wellSet.BitmapWellFocusSelected = this.svgPanels.WellFocusSelected.GetBitmap( width, height );
      wellSet.BitmapWellMouseDown = this.svgPanels.WellFocusSelected.GetBitmap( width, height );
      wellSet.BitmapWellMouseOver = this.svgPanels.WellFocusSelected.GetBitmap( width, height );
      // reset the panels to their original state
      this.svgPanels.WellActive.ReplaceColor( activeColor, Color.White );
      this.svgPanels.WellFocusSelected.ReplaceColor( focusedColor, Color.FromArgb( 255, 179, 230, 255 ) );
      this.svgPanels.WellMouseDown.ReplaceColor( activeClickColor, Color.White );
      this.svgPanels.WellMouseOver.ReplaceColor( activeMouseoverColor, Color.White );

      return wellSet;
    }

    /// <summary>
    /// Rasterises the templates unchanged. It must run while they hold their original colours,
    /// which is why the Unknown set is built first.
    /// </summary>
    private WellPanel.WellPanelBitmapSet CreateOriginalBitmapSet( Size size )
    {
      var wellSet = new WellPanel.WellPanelBitmapSet();
      int width = size.Width == 0? 100 : size.Width;
      int height = size.Height == 0? 100 : size.Height;
      // create bitmaps
      wellSet.BitmapWellActive = this.svgPanels.WellActive.GetBitmap( width, height );
      wellSet.BitmapWellDeactivated = this.svgPanels.WellDeactivated.GetBitmap( width, height );
      wellSet.BitmapWellDisabled = this.svgPanels.WellDisabled.GetBitmap( width, height );
      wellSet.BitmapWellFocusSelected = this.svgPanels.WellFocusSelected.GetBitmap( width, height );
      wellSet.BitmapWellMouseDown = this.svgPanels.WellFocusSelected.GetBitmap( width, height );
      wellSet.BitmapWellMouseOver = this.svgPanels.WellFocusSelected.GetBitmap( width, height );
      return wellSet;
    }

    /// <summary>
    /// Scales each channel by 1.3 and truncates. Values above 255 are capped, and values below 60
    /// are raised to 100. For example, red (255,0,0) becomes (255,100,100), and (57,181,74) becomes
    /// (74,235,96).
    /// </summary>
    private Color GetMouseOverColor( Color baseColor )
    {
      int red = (int)(baseColor.R * 1.3);
      int green = (int)(baseColor.G * 1.3);
      int blue = (int)(baseColor.B * 1.3);

      if( red > 255 )
      {
        red = 255;
      }
      else if( red < 60 )
      {
        red = 100;
      }
      if( green > 255 )
      {
        green = 255;
      }
      else if( green < 60 )
      {
        green = 100;
      }
      if( blue > 255 )
      {
        blue = 255;
      }
      else if( blue < 60 )
      {
        blue = 100;
      }
      return Color.FromArgb( red, green, blue );
    }

    /// <summary>
    /// Enables or disables the whole control, moving to the UI thread when needed.
    /// </summary>
    public void SetEnabled( bool enable )
    {
      if( this.InvokeRequired )
      {
        ExperimentOverviewDisplay.DelegateSetEnabled del = this.SetEnabled;
        this.BeginInvoke( del, enable );
      }
      else
      {
        this.Enabled = enable;
      }
    }

    #region Component Designer generated code

    /// <summary>
    /// Builds the bottom tool strip and the fill panel that holds the well view. The parameter
    /// items are listed in the order GetCurrentParameter and SetParameter rely on.
    /// </summary>
    private void InitializeComponent()
    {
      this.toolStrip1 = new ToolStrip();
      this.toolStripLabelParameter = new ToolStripLabel();
      this.toolStripComboBoxParameter = new ToolStripComboBox();
      this.toolStripSeparator1 = new ToolStripSeparator();
      this.toolStripLabelDose = new ToolStripLabel();
      this.toolStripComboBoxDose = new ToolStripComboBox();
      this.panel = new Panel();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.Dock = DockStyle.Bottom;
      this.toolStrip1.Items.AddRange( new ToolStripItem[] {
        this.toolStripLabelParameter,
        this.toolStripComboBoxParameter,
        this.toolStripSeparator1,
        this.toolStripLabelDose,
        this.toolStripComboBoxDose} );
      this.toolStrip1.Location = new Point( 0, 295 );
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new Size( 508, 25 );
      this.toolStrip1.TabIndex = 0;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // toolStripLabelParameter
      // 
      this.toolStripLabelParameter.Name = "toolStripLabelParameter";
      this.toolStripLabelParameter.Size = new Size( 64, 22 );
      this.toolStripLabelParameter.Text = "Parameter:";
      // 
      // toolStripComboBoxParameter
      // 
      this.toolStripComboBoxParameter.DropDownStyle = ComboBoxStyle.DropDownList;
      this.toolStripComboBoxParameter.Items.AddRange( new object[] {
        "Well Labels",
        "Active Channels",
        "Active Wells"} );
      this.toolStripComboBoxParameter.Name = "toolStripComboBoxParameter";
      this.toolStripComboBoxParameter.Size = new Size( 121, 25 );
      this.toolStripComboBoxParameter.SelectedIndexChanged += new EventHandler( this.OnToolStripComboBoxParameterSelectedIndexChanged );
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new Size( 6, 25 );
      // 
      // toolStripLabelDose
      // 
      this.toolStripLabelDose.Name = "toolStripLabelDose";
      this.toolStripLabelDose.Size = new Size( 38, 22 );
      this.toolStripLabelDose.Text = "Label:";
      // 
      // toolStripComboBoxDose
      // 
      this.toolStripComboBoxDose.DropDownStyle = ComboBoxStyle.DropDownList;
      this.toolStripComboBoxDose.Name = "toolStripComboBoxDose";
      this.toolStripComboBoxDose.Size = new Size( 121, 25 );
      this.toolStripComboBoxDose.SelectedIndexChanged += new EventHandler( this.OnToolStripComboBoxDoseSelectedIndexChanged );
      // 
      // panel
      // 
      this.panel.Dock = DockStyle.Fill;
      this.panel.Location = new Point( 0, 0 );
      this.panel.Name = "panel";
      this.panel.Size = new Size( 508, 295 );
      this.panel.TabIndex = 1;
      // 
      // ExperimentOverviewDisplay
      // 
      this.AutoScaleDimensions = new SizeF( 6F, 13F );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add( this.panel );
      this.Controls.Add( this.toolStrip1 );
      this.Name = "ExperimentOverviewDisplay";
      this.Size = new Size( 508, 320 );
      this.toolStrip1.ResumeLayout( false );
      this.toolStrip1.PerformLayout();
      this.ResumeLayout( false );
      this.PerformLayout();
    }

    #endregion
  }
}
