/*
 * Lets the user confirm the labware needed to prepare the dilution series, and shows the compound
 * holder layout with one color button per compound. Populate rebuilds every dynamic control from
 * the given settings. It fills the settings field that OnCompoundsHandleCreated reads later, so it
 * has to run before the compound view gets its handle. Each LabwareView's confirmation feeds
 * HasSuccessfullyFinished, which drives CanContinue and EvtCanContinue. During an upload,
 * ShowUploadStarted swaps the tab control for busyView, ShowUploadProgress moves its progress bar,
 * and ShowUploadFinished swaps the tab control back on success.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Settings.Pipetting;
using Branelor.Tools;
using GalmeNex;

namespace Branelor.Multiwell.GUI.PipetWizard
{
  public class PipetWizardPrepLabware : UserControl, IPipetWizardPage
  {
    #region Private Members

    /// <summary>
    /// Used to re-post Populate onto the UI thread through BeginInvoke.
    /// </summary>
    private delegate void DelegatePopulate(PipetAutomationSettings settings, InfoPlate plate);
    /// <summary>
    /// Palette keyed by compound ID. AddCompound removes each color it hands out and refills the
    /// palette only when it is empty; Populate does not reset it, so colors keep being used up
    /// across repopulations.
    /// </summary>
    private Dictionary<int, Color> availableColors = Utils.Colors.CompoundColors();
    /// <summary>
    /// Keyed by InternalCompoundID, so a second compound with the same ID makes Add throw in
    /// AddCompound.
    /// </summary>
    private Dictionary<int, CheckBox> compoundButtons = new Dictionary<int, CheckBox>();

    /// <summary>
    /// Holds every confirmable view, including the medium reservoir. The page counts as finished
    /// only when all of them are confirmed.
    /// </summary>
    private List<LabwareView> labware = new List<LabwareView>();
    private BitmapMultiwellSelection compounds;

    private PipetAutomationSettings settings = null;
    bool canContinue = false;
    private bool isBusy = false;

    private ProtocolAnalysisView busyView;
    private PipetWizardPrepAllocation planView;
    /// <summary>
    /// Stored only. EvaluateCanContinue reads just HasSuccessfullyFinished, so a door change raises
    /// EvtCanContinue only if that value had already changed.
    /// </summary>
    private enDoorState currentDoorState;
    private bool hasSuccessfullyFinished = false;

    #endregion
    #region IPipetWizardPage

    public Control Control => this;
    /// <summary>
    /// The setter raises EvtCanContinue only on a real change, so repeated evaluations with the
    /// same result stay silent.
    /// </summary>
    public bool CanContinue
    {
      get => canContinue;
      private set
      {
        if (canContinue != value)
        {
          canContinue = value;
          EvtCanContinue?.Invoke(this, new WizardCanContinueEventArgs(canContinue));
        }
      }
    }
    /// <summary>
    /// Like CanContinue, EvtIsBusy fires only when the value actually flips.
    /// </summary>
    public bool IsBusy
    {
      get => isBusy;
      private set
      {
        if (isBusy != value)
        {
          isBusy = value;
          EvtIsBusy?.Invoke(this, new WizardIsBusyEventArgs(isBusy));
        }
      }
    }
    public enDoorState CurrentDoorState
    {
      get => currentDoorState;
      set
      {
        if (value != currentDoorState)
        {
          currentDoorState = value;
          EvaluateCanContinue();
        }
      }
    }
    public bool HasSuccessfullyFinished
    {
      get => hasSuccessfullyFinished;
      set
      {
        if (value != hasSuccessfullyFinished)
        {
          hasSuccessfullyFinished = value;
          EvaluateCanContinue();
        }


      }

    }
    /// <summary>
    /// CanContinue mirrors HasSuccessfullyFinished; both property setters above call this whenever
    /// their value changes.
    /// </summary>
    public void EvaluateCanContinue()
    {
      CanContinue = HasSuccessfullyFinished;
    }

    public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;
    public event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;


    #endregion

    public event EventHandler<PipetWizardPrepAllocation.SavePlatesEventArgs> EvtSavePlates;

    /// <summary>
    /// settings is still null here, so busyView is populated again in Populate. planView goes on
    /// the plan tab, but busyView is not added to Controls until ShowUploadStarted.
    /// </summary>
    public PipetWizardPrepLabware()
    {
      InitializeComponent();
      HasSuccessfullyFinished = false;

      this.busyView = new ProtocolAnalysisView();
      this.busyView.Dock = DockStyle.Fill;
      this.busyView.Populate(settings, "Preparation");

      this.planView = new PipetWizardPrepAllocation();
      this.planView.EvtSavePlates += OnSavePlates;
      this.planView.Dock = DockStyle.Fill;

      this.tabPagePlan.Controls.Add(this.planView);

      IsBusy = false;
    }

    /// <summary>
    /// Re-raises the plan view's save request with this page as sender.
    /// </summary>
    private void OnSavePlates(object sender, PipetWizardPrepAllocation.SavePlatesEventArgs e)
    {
      EvtSavePlates?.Invoke(this, e);
    }

    /// <summary>
    /// When called off the UI thread, the call is queued with BeginInvoke and returns at once, so
    /// callers must not expect the controls to be rebuilt on return.
    /// </summary>
    public void Populate(PipetAutomationSettings settings, InfoPlate plate)
    {

      if (InvokeRequired)
      {
        BeginInvoke(new DelegatePopulate(Populate), new object[] { settings, plate });
      }
      else
      {
        this.settings = settings;

        // The old selection view is unhooked before disposal, so its handler cannot fire against
        // the new settings.
        if (this.compounds != null)
        {
          this.tableLayoutPanelCompounds.Controls.Remove(this.compounds);
          this.compounds.HandleCreated -= OnCompoundsHandleCreated;
          this.compounds.Dispose();
        }

        this.compounds = new BitmapMultiwellSelection();
        this.compounds.Initialize(settings.CompoundHolder, BitmapMultiwellSelection.enSelectionMode.Single, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
        this.compounds.AllowActiveStateChange = false;
        // First throws when the allocation has no compound holder, whereas the title lookup
        // further down tolerates that case.
        this.compounds.Tag = settings.PreparationLabwareAllocation.First(x => x.Value.Type == InfoLabware.enLabwareType.CompoundHolder).Key.ToString();
        this.compounds.GroupIDUpdater = (state) => state.groupID;

        this.compounds.Dock = DockStyle.Fill;
        // Well states and groups can only be applied once the control has a handle, so they are
        // set in OnCompoundsHandleCreated and not here.
        this.compounds.HandleCreated += OnCompoundsHandleCreated;

        this.tableLayoutPanelCompounds.Controls.Add(this.compounds, 0, 0);

        this.flowLayoutPanelCompoundSelect.Controls.Clear();

        foreach (var b in compoundButtons.Values)
        {
          b.Dispose();
        }
        compoundButtons.Clear();

        // Adds one button per prepared compound, in PrepareSteps order; this also gives compounds
        // without a color a palette color before the holder view draws groups.
        foreach (var (compound, steps) in settings.PrepareSteps)
        {
          // Create new colors if any are undefinded
          AddCompound(compound);
        }
        this.flowLayoutPanelTipRacks.Controls.Clear();
        this.flowLayoutPanelLabware.Controls.Clear();
        this.flowLayoutPanelOther.Controls.Clear();

        // Unsubscribing before Dispose keeps old views from changing HasSuccessfullyFinished.
        foreach (LabwareView lv in this.labware)
        {
          lv.EvtConfirmedChanged -= OnLabwareConfirmedChanged;
          lv.Dispose();
        }
        this.labware.Clear();

        // Ordering by slot key fixes the display order. Only tip racks get their own panel;
        // everything else, compound holder included, goes to the labware panel.
        foreach (var kvp in settings.PreparationLabwareAllocation.OrderBy(x => x.Key))
        {
          LabwareView lv = new LabwareView();

          lv.Populate(kvp.Value);
          lv.EvtConfirmedChanged += OnLabwareConfirmedChanged;

          if (kvp.Value.Type == InfoLabware.enLabwareType.TipRack)
          {
            this.flowLayoutPanelTipRacks.Controls.Add(lv);
          }
          else
          {
            this.flowLayoutPanelLabware.Controls.Add(lv);
          }
          labware.Add(lv);
        }

        this.groupBoxCompounds.Text = "Setup for the Compound Holder";
        var cmpHolder = settings.PreparationLabwareAllocation.Values.FirstOrDefault(x => x.Type == InfoLabware.enLabwareType.CompoundHolder);
        if (cmpHolder != null)
        {
          if (!string.IsNullOrEmpty(cmpHolder.Name))
          {
            this.groupBoxCompounds.Text += @" (" + cmpHolder.Name + @")";
          }
          else
          {
            this.groupBoxCompounds.Text += @" (" + cmpHolder.OpentronsID + @")";
          }
        }

        // Additional labware: Dilution medium in a reservoir (required minimum amount)
        LabwareView lvMedium = new LabwareView();

        var il = InfoLabware.Create("medium");
        il.Type = InfoLabware.enLabwareType.Reservoir;

        // Sums each step's diluent volume, or the sum of its intermediate steps when it has them,
        // then divides by 1000 and rounds up. For example, steps of 1500 and 700 give 2200 / 1000
        // = 2.2, which rounds up to 3 for the label.
        int mediumVolume = (int)Math.Ceiling(settings.PrepareSteps.SelectMany(x => x.Item2).Select(x =>
        {
          if (x.HasIntermediateSteps)
          {
            return x.IntermediateSteps.Select(y => y.DiluentVolume).Sum();
          }
          else
          {
            return x.DiluentVolume;
          }
        }).Sum() / 1000.0);

        il.Name = @"Cell Medium in Reservoir (> " + mediumVolume.ToString() + @" ml)";
        lvMedium.Populate(il);
        lvMedium.EvtConfirmedChanged += OnLabwareConfirmedChanged;

        this.flowLayoutPanelOther.Controls.Add(lvMedium);
        labware.Add(lvMedium);

        // If the box was checked, this raises CheckedChanged with the handler attached, which
        // calls SetConfirmation(false) on the freshly built views.
        this.checkBoxAllLabwarePresent.Checked = false;

        this.planView.Populate(settings, plate.PlateLayout);

        // Resets the busy view to the start of a 10-step scale ahead of the next upload.
        this.busyView.Populate(settings, "Preparation");
        this.busyView.SetProgress(0, 10);
        this.HasSuccessfullyFinished = false;
      }
    }
    /// <summary>
    /// Recomputes the finished state from all views. If the user unconfirms one while "All labware
    /// present" is ticked, the box is cleared with its handler detached, so the other confirmations
    /// are not also revoked.
    /// </summary>
    private void OnLabwareConfirmedChanged(object sender, EventArgs e)
    {
      HasSuccessfullyFinished = labware.All(x => x.IsConfirmed);
      if (checkBoxAllLabwarePresent.Checked && !HasSuccessfullyFinished)
      {
        checkBoxAllLabwarePresent.CheckedChanged -= checkBoxAllLabwarePresent_CheckedChanged;
        checkBoxAllLabwarePresent.Checked = false;
        checkBoxAllLabwarePresent.CheckedChanged += checkBoxAllLabwarePresent_CheckedChanged;
      }
    }

    /// <summary>
    /// A well is Active only when it is the source well of some compound's first step, and Disabled
    /// otherwise. Each compound then gets its color group and a selection on that same well. This
    /// indexes Item2[0], so every step list must be non-empty.
    /// </summary>
    private void OnCompoundsHandleCreated(object sender, EventArgs e)
    {
      var states = settings.CompoundHolder.GetWellIDs().ToDictionary(x => x, x =>
      {
        if (settings.PrepareSteps.Any(p => p.Item2[0].SourcePlateWellBranelorID == x))
        {
          // This compound is in the prepared series
          return BitmapWellPanel.enState.Active;
        }
        return BitmapWellPanel.enState.Disabled;
      });
      this.compounds.SetWellStates(states, false);

      foreach (var (c, steps) in settings.PrepareSteps)
      {
        this.compounds.SetGroup(c.InternalCompoundID, c.Color);
        this.compounds.SetGroupSelection(c.InternalCompoundID, new List<int>() { steps[0].SourcePlateWellBranelorID }, false);
      }
    }

    private void AddCompound(Compound compound)
    {
      // Only compounds without a usable color draw from the shared palette. The entry keyed by
      // their own ID is preferred, otherwise the first remaining one. Taken colors are removed, and
      // the palette is refilled once it has been used up.
      if (compound.Color.IsEmpty || compound.Color == Color.Transparent || compound.Color == Color.White)
      {
        // Assign a uniform color
        int key = compound.InternalCompoundID;
        if (availableColors.Count == 0)
        {
          availableColors = Utils.Colors.CompoundColors();
        }
        if (!availableColors.ContainsKey(key))
        {
          key = availableColors.First().Key;
        }
        compound.Color = availableColors[key];
        availableColors.Remove(key);
      }

      CheckBox selector = new CheckBox();
      selector.Appearance = Appearance.Button;
      selector.BackColor = compound.Color;
      selector.FlatStyle = FlatStyle.Flat;
      selector.FlatAppearance.BorderColor = Color.Black;
      selector.FlatAppearance.BorderSize = 1;
      selector.FlatAppearance.CheckedBackColor = compound.Color;
      // The first six buttons are 140 wide. Adding the seventh shrinks all existing buttons, and
      // every later one, to 130, so a list of 8 ends with all 8 at 130.
      if (compoundButtons.Count < 6)
      {
        selector.MinimumSize = new Size(140, 40);
      }
      else if (compoundButtons.Count == 6)
      {
        foreach (var item in compoundButtons.Values)
        {
          item.MinimumSize = new Size(130, 40);
        }
        selector.MinimumSize = new Size(130, 40);
      }
      else
      {
        selector.MinimumSize = new Size(130, 40);
      }
      // Capped at the panel's client size at the moment the button is created; later resizes do
      // not update it.
      selector.MaximumSize = flowLayoutPanelCompoundSelect.ClientSize;
      selector.AutoSize = true;
      selector.TextAlign = ContentAlignment.MiddleCenter;
      selector.Text = compound.CompoundID;
      selector.Name = compound.InternalCompoundID.ToString();
      // A duplicate InternalCompoundID throws here after the color has already been taken from the
      // palette.
      compoundButtons.Add(compound.InternalCompoundID, selector);
      flowLayoutPanelCompoundSelect.Controls.Add(selector);
    }

    #region Upload Progress
    private delegate void DelegateUploadStarted();
    /// <summary>
    /// Marks the page busy and not finished, then replaces the tab control with the progress view.
    /// </summary>
    public void ShowUploadStarted()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateUploadStarted(ShowUploadStarted));
      }
      else
      {
        IsBusy = true;
        HasSuccessfullyFinished = false;
        SuspendLayout();
        this.Controls.Remove(this.tabControl1);
        this.Controls.Add(this.busyView);
        ResumeLayout();
      }
    }

    private delegate void DelegateUploadFinished(ResultTuple result);
    /// <summary>
    /// On success the tabs come back and the finished state is recomputed from the confirmations.
    /// On failure busyView stays up showing the error, and the tab control stays removed.
    /// </summary>
    public void ShowUploadFinished(ResultTuple result)
    {
      if (InvokeRequired)
      {
        BeginInvoke(new DelegateUploadFinished(ShowUploadFinished), new object[] { result });
      }
      else
      {
        IsBusy = false;
        if (result.IsOK())
        {
          SuspendLayout();
          this.Controls.Remove(this.busyView);
          this.Controls.Add(this.tabControl1);
          ResumeLayout();

          HasSuccessfullyFinished = labware.All(x => x.IsConfirmed);
        }
        else
        {
          busyView.ShowUploadError(result.Message);
          HasSuccessfullyFinished = false;
        }
      }
    }

    /// <summary>
    /// Only two message shapes move the bar. The diluent-distribution message sets 1 of 10, and
    /// "Finished compound 3/8" sets 3 of 8; any other message is ignored, and so is a number too
    /// large for TryParse.
    /// </summary>
    public void ShowUploadProgress(string stateMessage)
    {
      if (string.IsNullOrEmpty(stateMessage))
        return;

      if (stateMessage.Contains("Dilution Series: Finished diluent distribution"))
      {
        busyView.SetProgress(1, 10);
      }
      else
      {
        System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(@"Dilution Series: Finished compound ([0-9]+)/([0-9]+)");
        var match = rx.Match(stateMessage);
        if (match.Success)
        {
          bool ok1 = int.TryParse(match.Groups[1].Value, out int finishedCompounds);
          bool ok2 = int.TryParse(match.Groups[2].Value, out int totalCompounds);

          if (ok1 && ok2)
          {
            busyView.SetProgress(finishedCompounds, totalCompounds);
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Checking the box confirms every view. If SetConfirmation raises EvtConfirmedChanged,
    /// OnLabwareConfirmedChanged unchecks the box partway through the loop while some views are
    /// still unconfirmed, so the box is re-checked afterwards with its handler detached to avoid
    /// re-running the loop. Unchecking it revokes all confirmations.
    /// </summary>
    private void checkBoxAllLabwarePresent_CheckedChanged(object sender, EventArgs e)
    {
      if (sender != null && sender is CheckBox)
      {
        CheckBox ch = sender as CheckBox;

        if (ch.Checked)
        {
          foreach (var lw in this.labware)
          {
            lw.SetConfirmation(true);
          }
          checkBoxAllLabwarePresent.CheckedChanged -= checkBoxAllLabwarePresent_CheckedChanged;
          checkBoxAllLabwarePresent.Checked = true;
          checkBoxAllLabwarePresent.CheckedChanged += checkBoxAllLabwarePresent_CheckedChanged;
        }
        else if (!ch.Checked)
        {
          foreach (var lw in this.labware)
          {
            lw.SetConfirmation(false);
          }
        }
      }
    }

    #region Component Designer generated code

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Disposes only the designer container. The dynamically created views live in Controls or in
    /// the lists above.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the static layout: a Labware tab holding the tip rack, labware and liquid panels plus
    /// the compound holder area, and an empty Preparation Plan tab that the constructor fills.
    /// </summary>
    private void InitializeComponent()
    {
      this.tableLayoutPanelOuter = new System.Windows.Forms.TableLayoutPanel();
      this.label1 = new System.Windows.Forms.Label();
      this.groupBoxCompounds = new System.Windows.Forms.GroupBox();
      this.tableLayoutPanelCompounds = new System.Windows.Forms.TableLayoutPanel();
      this.flowLayoutPanelCompoundSelect = new System.Windows.Forms.FlowLayoutPanel();
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
      this.groupBoxLabware = new System.Windows.Forms.GroupBox();
      this.flowLayoutPanelLabware = new System.Windows.Forms.FlowLayoutPanel();
      this.groupBoxTipRack = new System.Windows.Forms.GroupBox();
      this.flowLayoutPanelTipRacks = new System.Windows.Forms.FlowLayoutPanel();
      this.groupBoxOther = new System.Windows.Forms.GroupBox();
      this.flowLayoutPanelOther = new System.Windows.Forms.FlowLayoutPanel();
      this.checkBoxAllLabwarePresent = new System.Windows.Forms.CheckBox();
      this.tabControl1 = new System.Windows.Forms.TabControl();
      this.tabPageLabware = new System.Windows.Forms.TabPage();
      this.tabPagePlan = new System.Windows.Forms.TabPage();
      this.tableLayoutPanelOuter.SuspendLayout();
      this.groupBoxCompounds.SuspendLayout();
      this.tableLayoutPanelCompounds.SuspendLayout();
      this.tableLayoutPanel1.SuspendLayout();
      this.tableLayoutPanel2.SuspendLayout();
      this.groupBoxLabware.SuspendLayout();
      this.groupBoxTipRack.SuspendLayout();
      this.groupBoxOther.SuspendLayout();
      this.tabControl1.SuspendLayout();
      this.tabPageLabware.SuspendLayout();
      this.SuspendLayout();
      // 
      // tableLayoutPanelOuter
      // 
      this.tableLayoutPanelOuter.ColumnCount = 1;
      this.tableLayoutPanelOuter.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanelOuter.Controls.Add(this.label1, 0, 0);
      this.tableLayoutPanelOuter.Controls.Add(this.groupBoxCompounds, 0, 2);
      this.tableLayoutPanelOuter.Controls.Add(this.tableLayoutPanel1, 0, 1);
      this.tableLayoutPanelOuter.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanelOuter.Location = new System.Drawing.Point(3, 3);
      this.tableLayoutPanelOuter.Name = "tableLayoutPanelOuter";
      this.tableLayoutPanelOuter.RowCount = 3;
      this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
      this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 47.61905F));
      this.tableLayoutPanelOuter.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 52.38095F));
      this.tableLayoutPanelOuter.Size = new System.Drawing.Size(725, 310);
      this.tableLayoutPanelOuter.TabIndex = 0;
      // 
      // label1
      // 
      this.label1.Anchor = System.Windows.Forms.AnchorStyles.None;
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.Location = new System.Drawing.Point(109, 3);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(506, 24);
      this.label1.TabIndex = 0;
      this.label1.Text = "Confirm Labware needed for the Dilution Series Preparation";
      // 
      // groupBoxCompounds
      // 
      this.groupBoxCompounds.Controls.Add(this.tableLayoutPanelCompounds);
      this.groupBoxCompounds.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBoxCompounds.Location = new System.Drawing.Point(3, 166);
      this.groupBoxCompounds.Name = "groupBoxCompounds";
      this.groupBoxCompounds.Size = new System.Drawing.Size(719, 141);
      this.groupBoxCompounds.TabIndex = 1;
      this.groupBoxCompounds.TabStop = false;
      this.groupBoxCompounds.Text = "Setup for the Compound Holder";
      // 
      // tableLayoutPanelCompounds
      // 
      this.tableLayoutPanelCompounds.ColumnCount = 2;
      this.tableLayoutPanelCompounds.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 300F));
      this.tableLayoutPanelCompounds.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanelCompounds.Controls.Add(this.flowLayoutPanelCompoundSelect, 1, 0);
      this.tableLayoutPanelCompounds.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanelCompounds.Location = new System.Drawing.Point(3, 16);
      this.tableLayoutPanelCompounds.Name = "tableLayoutPanelCompounds";
      this.tableLayoutPanelCompounds.RowCount = 1;
      this.tableLayoutPanelCompounds.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanelCompounds.Size = new System.Drawing.Size(713, 122);
      this.tableLayoutPanelCompounds.TabIndex = 0;
      // 
      // flowLayoutPanelCompoundSelect
      // 
      this.flowLayoutPanelCompoundSelect.AutoScroll = true;
      this.flowLayoutPanelCompoundSelect.BackColor = System.Drawing.Color.White;
      this.flowLayoutPanelCompoundSelect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
      this.flowLayoutPanelCompoundSelect.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.flowLayoutPanelCompoundSelect.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flowLayoutPanelCompoundSelect.Enabled = false;
      this.flowLayoutPanelCompoundSelect.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
      this.flowLayoutPanelCompoundSelect.Location = new System.Drawing.Point(303, 3);
      this.flowLayoutPanelCompoundSelect.Name = "flowLayoutPanelCompoundSelect";
      this.flowLayoutPanelCompoundSelect.Size = new System.Drawing.Size(407, 116);
      this.flowLayoutPanelCompoundSelect.TabIndex = 32;
      // 
      // tableLayoutPanel1
      // 
      this.tableLayoutPanel1.ColumnCount = 1;
      this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
      this.tableLayoutPanel1.Controls.Add(this.checkBoxAllLabwarePresent, 0, 1);
      this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 33);
      this.tableLayoutPanel1.Name = "tableLayoutPanel1";
      this.tableLayoutPanel1.RowCount = 2;
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 80F));
      this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
      this.tableLayoutPanel1.Size = new System.Drawing.Size(719, 127);
      this.tableLayoutPanel1.TabIndex = 2;
      // 
      // tableLayoutPanel2
      // 
      this.tableLayoutPanel2.ColumnCount = 3;
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 60F));
      this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 245F));
      this.tableLayoutPanel2.Controls.Add(this.groupBoxLabware, 0, 0);
      this.tableLayoutPanel2.Controls.Add(this.groupBoxTipRack, 0, 0);
      this.tableLayoutPanel2.Controls.Add(this.groupBoxOther, 1, 0);
      this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
      this.tableLayoutPanel2.Name = "tableLayoutPanel2";
      this.tableLayoutPanel2.RowCount = 1;
      this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tableLayoutPanel2.Size = new System.Drawing.Size(713, 95);
      this.tableLayoutPanel2.TabIndex = 2;
      // 
      // groupBoxLabware
      // 
      this.groupBoxLabware.Controls.Add(this.flowLayoutPanelLabware);
      this.groupBoxLabware.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBoxLabware.Location = new System.Drawing.Point(190, 3);
      this.groupBoxLabware.Name = "groupBoxLabware";
      this.groupBoxLabware.Size = new System.Drawing.Size(274, 89);
      this.groupBoxLabware.TabIndex = 2;
      this.groupBoxLabware.TabStop = false;
      this.groupBoxLabware.Text = "Other Labware";
      // 
      // flowLayoutPanelLabware
      // 
      this.flowLayoutPanelLabware.AutoScroll = true;
      this.flowLayoutPanelLabware.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flowLayoutPanelLabware.Location = new System.Drawing.Point(3, 16);
      this.flowLayoutPanelLabware.Name = "flowLayoutPanelLabware";
      this.flowLayoutPanelLabware.Size = new System.Drawing.Size(268, 70);
      this.flowLayoutPanelLabware.TabIndex = 0;
      // 
      // groupBoxTipRack
      // 
      this.groupBoxTipRack.Controls.Add(this.flowLayoutPanelTipRacks);
      this.groupBoxTipRack.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBoxTipRack.Location = new System.Drawing.Point(3, 3);
      this.groupBoxTipRack.Name = "groupBoxTipRack";
      this.groupBoxTipRack.Size = new System.Drawing.Size(181, 89);
      this.groupBoxTipRack.TabIndex = 0;
      this.groupBoxTipRack.TabStop = false;
      this.groupBoxTipRack.Text = "Tip Racks";
      // 
      // flowLayoutPanelTipRacks
      // 
      this.flowLayoutPanelTipRacks.AutoScroll = true;
      this.flowLayoutPanelTipRacks.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flowLayoutPanelTipRacks.Location = new System.Drawing.Point(3, 16);
      this.flowLayoutPanelTipRacks.Name = "flowLayoutPanelTipRacks";
      this.flowLayoutPanelTipRacks.Size = new System.Drawing.Size(175, 70);
      this.flowLayoutPanelTipRacks.TabIndex = 0;
      // 
      // groupBoxOther
      // 
      this.groupBoxOther.Controls.Add(this.flowLayoutPanelOther);
      this.groupBoxOther.Dock = System.Windows.Forms.DockStyle.Fill;
      this.groupBoxOther.Location = new System.Drawing.Point(470, 3);
      this.groupBoxOther.Name = "groupBoxOther";
      this.groupBoxOther.Size = new System.Drawing.Size(240, 89);
      this.groupBoxOther.TabIndex = 1;
      this.groupBoxOther.TabStop = false;
      this.groupBoxOther.Text = "Liquids";
      // 
      // flowLayoutPanelOther
      // 
      this.flowLayoutPanelOther.AutoScroll = true;
      this.flowLayoutPanelOther.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flowLayoutPanelOther.Location = new System.Drawing.Point(3, 16);
      this.flowLayoutPanelOther.Name = "flowLayoutPanelOther";
      this.flowLayoutPanelOther.Size = new System.Drawing.Size(234, 70);
      this.flowLayoutPanelOther.TabIndex = 0;
      // 
      // checkBoxAllLabwarePresent
      // 
      this.checkBoxAllLabwarePresent.AutoSize = true;
      this.checkBoxAllLabwarePresent.Dock = System.Windows.Forms.DockStyle.Right;
      this.checkBoxAllLabwarePresent.Location = new System.Drawing.Point(601, 104);
      this.checkBoxAllLabwarePresent.Name = "checkBoxAllLabwarePresent";
      this.checkBoxAllLabwarePresent.Size = new System.Drawing.Size(115, 20);
      this.checkBoxAllLabwarePresent.TabIndex = 3;
      this.checkBoxAllLabwarePresent.Text = "All labware present";
      this.checkBoxAllLabwarePresent.UseVisualStyleBackColor = true;
      this.checkBoxAllLabwarePresent.CheckedChanged += new System.EventHandler(this.checkBoxAllLabwarePresent_CheckedChanged);
      // 
      // tabControl1
      // 
      this.tabControl1.Controls.Add(this.tabPageLabware);
      this.tabControl1.Controls.Add(this.tabPagePlan);
      this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl1.Location = new System.Drawing.Point(0, 0);
      this.tabControl1.Name = "tabControl1";
      this.tabControl1.SelectedIndex = 0;
      this.tabControl1.Size = new System.Drawing.Size(739, 342);
      this.tabControl1.TabIndex = 1;
      // 
      // tabPageLabware
      // 
      this.tabPageLabware.Controls.Add(this.tableLayoutPanelOuter);
      this.tabPageLabware.Location = new System.Drawing.Point(4, 22);
      this.tabPageLabware.Name = "tabPageLabware";
      this.tabPageLabware.Padding = new System.Windows.Forms.Padding(3);
      this.tabPageLabware.Size = new System.Drawing.Size(731, 316);
      this.tabPageLabware.TabIndex = 0;
      this.tabPageLabware.Text = "Labware";
      this.tabPageLabware.UseVisualStyleBackColor = true;
      // 
      // tabPagePlan
      // 
      this.tabPagePlan.Location = new System.Drawing.Point(4, 22);
      this.tabPagePlan.Name = "tabPagePlan";
      this.tabPagePlan.Padding = new System.Windows.Forms.Padding(3);
      this.tabPagePlan.Size = new System.Drawing.Size(731, 316);
      this.tabPagePlan.TabIndex = 1;
      this.tabPagePlan.Text = "Preparation Plan";
      this.tabPagePlan.UseVisualStyleBackColor = true;
      // 
      // PipetWizardPrepLabware
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Transparent;
      this.Controls.Add(this.tabControl1);
      this.Name = "PipetWizardPrepLabware";
      this.Size = new System.Drawing.Size(739, 342);
      this.tableLayoutPanelOuter.ResumeLayout(false);
      this.tableLayoutPanelOuter.PerformLayout();
      this.groupBoxCompounds.ResumeLayout(false);
      this.tableLayoutPanelCompounds.ResumeLayout(false);
      this.tableLayoutPanel1.ResumeLayout(false);
      this.tableLayoutPanel1.PerformLayout();
      this.tableLayoutPanel2.ResumeLayout(false);
      this.groupBoxLabware.ResumeLayout(false);
      this.groupBoxTipRack.ResumeLayout(false);
      this.groupBoxOther.ResumeLayout(false);
      this.tabControl1.ResumeLayout(false);
      this.tabPageLabware.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelOuter;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.GroupBox groupBoxCompounds;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanelCompounds;
    /// <summary>
    /// Disabled in the designer, so the compound buttons only display colors and cannot be toggled.
    /// </summary>
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelCompoundSelect;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
    private System.Windows.Forms.GroupBox groupBoxLabware;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelLabware;
    private System.Windows.Forms.GroupBox groupBoxTipRack;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelTipRacks;
    private System.Windows.Forms.GroupBox groupBoxOther;
    private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelOther;
    private System.Windows.Forms.TabControl tabControl1;
    private System.Windows.Forms.TabPage tabPageLabware;
    private System.Windows.Forms.TabPage tabPagePlan;
    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private System.Windows.Forms.CheckBox checkBoxAllLabwarePresent;

    #endregion
  }
}
