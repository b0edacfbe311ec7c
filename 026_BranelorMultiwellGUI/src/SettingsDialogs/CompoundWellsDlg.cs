/*
 * Lets the user choose, on a well map, which of a plate's free wells belong to one compound. The
 * caller constructs the dialog, calls Initialize with the free wells and the compound, and then
 * shows it. On each Load the map is recoloured with the compound's colour and current wells, and
 * wells outside the free list are drawn disabled. Every selection event rebuilds the compound's
 * wells from the map. Next is enabled only while the compound holds at least one well.
 */
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.Multiwell.GUI.SettingsDialogs
{
  public partial class CompoundWellsDlg : Form
  {
    private readonly InfoPlate plate;
    public Compound Compound { get; private set; }
    private List<int> unassignedWells;
    /// <summary>
    /// Ensures the map panel and its event hooks are created once, even if Load runs again.
    /// </summary>
    private bool firstLoad = true;
    private BitmapMultiwellSelection allocationPanel;
    private ExperimentAlias aliases;
    public CompoundWellsDlg(InfoPlate plate, ExperimentAlias aliases)
    {
      this.StartPosition = FormStartPosition.Manual;
      // The dialog opens at the mouse pointer instead of centred.
      this.Location = Cursor.Position;
      
      this.aliases = aliases;

      this.plate = plate;
      InitializeComponent();
      this.buttonNext.Enabled = false;

      labelTitle.Text = "Assign wells to the " + aliases.Compound + " per mouse click or drag and drop.";
    }
    /// <summary>
    /// Sets the wells that can be assigned and the compound to assign them to
    /// </summary>
    public void Initialize(List<int> unassignedWells, Compound compound)
    {
      this.unassignedWells = unassignedWells;

      Compound = compound;
      // A compound that already has wells, such as one being edited, can go straight to Next.
      buttonNext.Enabled = Compound.WellIDs.Count > 0;
    }

    private void OnCompoundWellsDlgLoad(object sender, EventArgs e)
    {
      this.Text = "Assign wells for " + Compound.CompoundID;

      var allGroups = plate.Wells.Keys.ToList();

      if (firstLoad)
      {
        allocationPanel = new BitmapMultiwellSelection();
        allocationPanel.Initialize(plate, BitmapMultiwellSelection.enSelectionMode.Groups, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
        allocationPanel.Dock = DockStyle.Fill;
        allocationPanel.EvtGroupSelection += OnGroupSelection;
        allocationPanel.EvtReset += OnAllocationReset;
        panelWells.Controls.Add(allocationPanel);
        // Group -1 is the white background, and group 0 is the compound; clicks assign wells to
        // group 0.
        allocationPanel.SetGroup(-1, Color.White);
        allocationPanel.CurrentGroupID = 0;
        firstLoad = false;
      }

      allocationPanel.SetGroup(0, Compound.Color);
      // Moving every well to -1 before restoring the compound's wells to 0 clears any leftover
      // selection from an earlier load.
      allocationPanel.SetGroupSelection(-1, allGroups, false);
      allocationPanel.SetGroupSelection(0, Compound.WellIDs.ToList(), false);

      UpdateWellStates();
    }

    private void OnAllocationReset(object sender, EventArgs e)
    {
      UpdateWellStates();
    }

    private void UpdateWellStates()
    {
      var wells = plate.Wells.Keys.ToList();

      var wellStates = new Dictionary<int, BitmapWellPanel.enState>();

      foreach (var well in wells)
      {
        if (this.unassignedWells.Contains(well))
        {
          wellStates.Add(well, BitmapWellPanel.enState.Active);
        }
        else
        {
          wellStates.Add(well, BitmapWellPanel.enState.Disabled);
        }
      }
      // Wells not in the free list are disabled so they cannot be picked.
      allocationPanel.SetWellStates(wellStates, false);
    }

    private void OnGroupSelection(object sender, BitmapMultiwellSelection.GroupSelectionEventArgs e)
    {
      // empty means user reset
      if (e.GroupSelection.Count == 0)
      {
        this.Compound.ClearWells();
      }

      foreach (var group in e.GroupSelection.Keys)
      {
        if (group == 0)
        {
          // Rebuilds the wells from scratch, dropping any selected well not in the free list; each
          // kept well gets a new labelled dilution series.
          Compound.ClearWells();

          foreach (var well in e.GroupSelection[group])
          {
            if (this.unassignedWells.Contains(well))
              Compound.AddWell(well, new DilutionSeries(DilutionSeries.enSeriesType.Labelled));
          }
        }
      }
      buttonNext.Enabled = Compound.WellIDs.Count > 0;
    }

    private void OnButtonNextClick(object sender, EventArgs e)
    {
      // ShowDialog's caller sees OK and keeps the compound's new wells.
      DialogResult = DialogResult.OK;
      Close();
    }

    private void OnButtonCancelClick(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }
    public void Finish()
    {
      // Null when the dialog was never loaded, since the panel is created on first Load.
      if (allocationPanel !=null)
      {
        allocationPanel.Finish();
        allocationPanel.Dispose();
      }
    }
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        components?.Dispose();

        allocationPanel?.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
