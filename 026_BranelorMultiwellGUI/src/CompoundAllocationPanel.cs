/*
 * Keeps a group-selection well plate in step with the compound settings. Each
 * Compounds.EvtModified triggers a Redraw, which gives every compound a color group, selects its
 * wells and rebuilds the well labels. Between SuspendUpdate and ResumeUpdate, a modification only
 * sets a flag, and ResumeUpdate redraws once if any arrived. Redraw does nothing until the window
 * handle exists; OnHandleCreated then draws for the first time.
 */
using System.Drawing;
using System.Linq;
using System;
using Branelor.Multiwell.GUI.Utils;
using Branelor.Multiwell.Settings;
using Branelor.Multiwell.Utilities;
using GalmeNex;

namespace Branelor.Multiwell.GUI
{
    public class CompoundAllocationPanel : BitmapMultiwellSelection
    {

        // members ===========================================================================

        private readonly ICompoundSettings settings;
        /// <summary>
        /// True between SuspendUpdate and ResumeUpdate; while it is set, Redraw returns without
        /// drawing.
        /// </summary>
        private bool updateInProgress;
        /// <summary>
        /// Records that a modification arrived while updates were suspended.
        /// </summary>
        private bool updateNecessary;

        // construction / destruction ========================================================

        public CompoundAllocationPanel(ICompoundSettings settings)
        {
            this.settings = settings;
            this.settings.Compounds.EvtModified += OnCompoundsModified;
        }

        // public methods ====================================================================

        public void SuspendUpdate()
        {
            updateInProgress = true;
            // Cleared here so that only modifications made during this suspension count.
            updateNecessary = false;
        }

        public void ResumeUpdate()
        {
            updateInProgress = false;
            if (updateNecessary)
            {
                updateNecessary = false;
                // One redraw covers any number of modifications received while suspended.
                Redraw();
            }
        }

        // event handling ====================================================================

        private void OnCompoundsModified(object sender, EventArgs e)
        {
            if (updateInProgress)
            {
                updateNecessary = true;
                return;
            }
            Redraw();
        }

        // private methods ===================================================================

        public void Redraw()
        {
            // A call that returns here is not recorded in updateNecessary. A direct Redraw made
            // during a suspension is dropped, and before the handle exists OnHandleCreated makes
            // up for it.
            if (!IsHandleCreated || updateInProgress)
                return;


            foreach (var compound in settings.Compounds)
            {
                SetGroup(compound.InternalCompoundID, compound.Color);
                SetGroupSelection(compound.InternalCompoundID, compound.WellIDs, false);
            }

            UpdateWellLabels();
        }

        private void UpdateWellLabels()
        {
            // Every well starts with an empty label, so a well that gets no label below is cleared
            // when the dictionary is applied.
            var dictWellLabels = plate.GetWellIDs().ToDictionary(wellID => wellID, wellID => string.Empty);

            // With cumulative dilution series, every label stays empty.
            if (!settings.CumulativeDilutionSeries)
            {
                foreach (var compound in settings.Compounds)
                {
                    if (compound.InternalCompoundID == Compound.UnassignedCompoundID)
                        continue;

                    foreach (var wellID in compound.WellIDs)
                    {
                        var series = compound.WellSeries(wellID);

                        // Counts dose phases only. A series of control, dose and wash-out has 3
                        // phases; minus 1 each for control and wash-out leaves 1, so the dose at
                        // index 1 becomes the label. A single dose with neither extra phase uses
                        // index 0.
                        var count = series.Count;
                        if (series.HasControlPhase)
                        {
                            count -= 1;
                        }

                        if (series.HasWashOutPhase)
                        {
                            count -= 1;
                        }

                        if (count == 1 && !compound.IsControl)
                        {
                            // Index 1 skips a leading control phase; without one the dose is the
                            // first phase, at index 0.
                            int phaseIndex = series.HasControlPhase ? 1 : 0;
                            var wellLabel = series.DoseAtIndex(phaseIndex).Label;
                            dictWellLabels[wellID] = wellLabel;
                        }
                    }
                }
            }

            SetWellLabels(dictWellLabels, true);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Redraw();
        }

        // end ===============================================================================
    }
}
