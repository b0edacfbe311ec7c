/*
 * Shows a plate's compound allocation as a read-only well view beside a column of colored buttons,
 * one per assigned compound. When the view raises EvtReset, the handler adds a button for each
 * assigned compound, giving a color to any compound without one. It then redraws the view,
 * disables wells that belong to no compound and sets dose labels. Finish removes that handler and
 * finishes the view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.GUI;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    public partial class CompoundAllocationPanelAndList : UserControl
    {
        // members ===========================================================================

        private readonly InfoPlate plate;
        private readonly ICompoundSettings settings;

        private CompoundAllocationPanel allocationPanel;
        /// <summary>
        /// Pool of colors not yet handed out; AddCompound removes each color it assigns, so it
        /// never gives one color to two compounds.
        /// </summary>
        private Dictionary<int, Color> availableColors = Colors.CompoundColors();
        /// <summary>
        /// Buttons keyed by InternalCompoundID, so adding the same compound again replaces its
        /// button.
        /// </summary>
        private Dictionary<int, CheckBox> compoundButtons = new Dictionary<int, CheckBox>();

        // construction / destruction ========================================================

        public CompoundAllocationPanelAndList(InfoPlate plate, ICompoundSettings settings)
        {
            this.plate = plate;
            this.settings = settings;
            // Must run before panelWells is used below.
            InitializeComponent();

            allocationPanel = new CompoundAllocationPanel(settings);
            allocationPanel.EvtReset += OnAllocationPanelEvtReset;
            allocationPanel.Initialize(plate, BitmapMultiwellSelection.enSelectionMode.Groups, BitmapMultiwellSelection.enBackgroundDrawMode.GroupColors);
            allocationPanel.Dock = DockStyle.Fill;
            panelWells.Controls.Add(allocationPanel);
            // With both flags off, the view only displays the allocation.
            allocationPanel.AllowActiveStateChange = false;
            allocationPanel.AllowMouseClick = false;

            // special: no colorgroup for empty wells
            allocationPanel.SetGroup(BitmapMultiwellSelection.InvalidGroupID, Color.White);
        }


        public void Finish()
        {
            allocationPanel.EvtReset -= OnAllocationPanelEvtReset;
            allocationPanel.Finish();
        }


        // event handling

        private void OnAllocationPanelEvtReset(object sender, EventArgs e)
        {
            foreach (var compound in settings.Compounds)
            {
                if (compound.InternalCompoundID == Compound.UnassignedCompoundID)
                {
                    continue;
                }
                AddCompound(compound);
            }
            // Buttons come first because AddCompound may set compound colors, which Redraw then
            // reads for the groups.
            allocationPanel.Redraw();

            // Run after Redraw, so when CumulativeDilutionSeries is false the labels from
            // DrawWellLabels are the last ones passed to SetWellLabels.
            DisableFinishedWells();
            DrawWellLabels();

            allocationPanel.Refresh();
        }

        private void DisableFinishedWells()
        {
            // Every well starts Disabled, and only wells listed by an assigned compound become
            // Active, so empty wells and wells of the unassigned compound stay Disabled. A well ID
            // missing from plate.Wells is added as a new key by the indexer.
            var dictfinished = plate.Wells.Keys.ToDictionary(well => well, well => BitmapWellPanel.enState.Disabled);

            foreach (var compound in settings.Compounds)
            {
                if (compound.InternalCompoundID == Compound.UnassignedCompoundID)
                {
                    continue;
                }

                foreach (int wellID in compound.WellIDs)
                {
                    dictfinished[wellID] = BitmapWellPanel.enState.Active;
                }
            }

            allocationPanel.SetWellStates(dictfinished, false);
        }


        private void DrawWellLabels()
        {
            // Returns without calling SetWellLabels, so labels set earlier remain.
            if (settings.CumulativeDilutionSeries)
            {
                return;
            }

            var dictWellLabels = plate.Wells.Keys.ToDictionary(well => well, well => string.Empty);

            foreach (Compound compound in settings.Compounds)
            {
                if (compound.InternalCompoundID == Compound.UnassignedCompoundID)
                {
                    continue;
                }

                foreach (int wellID in compound.WellIDs)
                {
                    var series = compound.WellSeries(wellID);
                    // Any series with more than one phase is labelled with the dose at index 1;
                    // for a series of control then dose, that is the dose. Single-phase wells keep
                    // an empty label.
                    if (series.Count > 1)
                    {
                        dictWellLabels[wellID] = series.DoseAtIndex(1).Label;
                    }
                }
            }

            allocationPanel.SetWellLabels(dictWellLabels, true);
        }

        // private methods =============================================================

        /// <summary>
        /// Adds or updates 1 compound button to our selector list.
        /// Will assign a default color, if the compound does not provide one.
        /// </summary>
        /// <param name="compound"></param>
        private void AddCompound(Compound compound)
        {
            // assign any still unused color to that compound, if it did not provide one in the first place
            if (compound.Color == Color.Empty || compound.Color == Color.Transparent ||
                compound.Color == Color.White)
            {
                // Prefers the pool color keyed by the compound's own ID and falls back to the
                // first remaining entry; once the pool is empty, First throws
                // InvalidOperationException.
                var firstUnusedColorKey = compound.InternalCompoundID;
                if (!availableColors.ContainsKey(firstUnusedColorKey))
                {
                    firstUnusedColorKey = availableColors.First().Key;
                }

                compound.Color = availableColors[firstUnusedColorKey];
                availableColors.Remove(firstUnusedColorKey);
            }

            // remove existing buttons
            if (compoundButtons.ContainsKey(compound.InternalCompoundID))
            {
                // The old button is removed and disposed, so a re-added compound moves to the end
                // of the list.
                flowLayoutPanelCompoundSelect.Controls.Remove(compoundButtons[compound.InternalCompoundID]);
                compoundButtons[compound.InternalCompoundID].Dispose();
                compoundButtons.Remove(compound.InternalCompoundID);
            }

            // create button
            var button = new CheckBox()
            {
                Appearance = Appearance.Button,
                BackColor = compound.Color,
                FlatStyle = FlatStyle.Flat
            };
            button.FlatAppearance.BorderColor = Color.Black;
            button.FlatAppearance.BorderSize = 1;
            button.FlatAppearance.CheckedBackColor = compound.Color;

            // Make sure everything fits.
            if (compoundButtons.Count < 6)
            {
                // Count is read before the new button is added. The first six buttons are 140
                // wide; adding the seventh shrinks the six existing buttons and itself to 130, and
                // later buttons are 130.
                button.MinimumSize = new Size(140, 40);
            }
            else if (compoundButtons.Count == 6)
            {
                foreach (var oldButton in compoundButtons.Values)
                {
                    oldButton.MinimumSize = new Size(130, 40);
                }

                button.MinimumSize = new Size(130, 40);
            }
            else
            {
                button.MinimumSize = new Size(130, 40);
            }

            // Capped at the list's client size at this moment; later resizes of the list do not
            // change the cap.
            button.MaximumSize = flowLayoutPanelCompoundSelect.ClientSize;
            button.AutoSize = true;
            button.TextAlign = ContentAlignment.MiddleCenter;

            button.Text = compound.CompoundID;
            button.Name = compound.InternalCompoundID.ToString();
            compoundButtons.Add(compound.InternalCompoundID, button);

            flowLayoutPanelCompoundSelect.Controls.Add(button);
        }


        public void Draw(Bitmap bm)
        {
            // Reading Handle creates the view's window handle if none exists yet, which runs the
            // view's OnHandleCreated redraw before DrawToBitmap.
            Console.WriteLine(allocationPanel.Handle);
            DrawToBitmap(bm, new Rectangle(0, 0, bm.Width, bm.Height));
        }


        public void SetCompoundListWidth(int numColumns)
        {
            // Each column is 155 pixels, the width the designer gives the button column; for
            // example, 2 columns give 310.
            tableLayoutPanel.ColumnStyles[1].Width = numColumns * 155;
        }

    }
}
