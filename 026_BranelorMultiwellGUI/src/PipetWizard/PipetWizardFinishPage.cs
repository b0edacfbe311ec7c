/*
 * Fills one summary label from the settings once the wizard has done its work. The page has no
 * input of its own, so CanContinue is fixed at true and IsBusy at false. EvaluateCanContinue
 * reports true each time it is called. The door state and the finished flag are only stored.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.Multiwell.Pipet.Commands;
using Branelor.Multiwell.Settings.Pipetting;

namespace Branelor.Multiwell.GUI.PipetWizard
{
    /// <summary>
    /// Last page of the wizard: a summary of what was set up. It never blocks the wizard.
    /// </summary>
    public class PipetWizardFinishPage : UserControl, IPipetWizardPage
    {
        public event EventHandler<WizardCanContinueEventArgs> EvtCanContinue;
        public event EventHandler<WizardIsBusyEventArgs> EvtIsBusy;

        private readonly Label labelSummary;

        public Control Control => this;
        public bool CanContinue => true;
        public bool IsBusy => false;
        public enDoorState CurrentDoorState { get; set; }
        public bool HasSuccessfullyFinished { get; set; } = true;

        public void EvaluateCanContinue()
        {
            // Raised on every call, even when nothing changed, unlike the pages that compare old
            // and new values before raising.
            EvtCanContinue?.Invoke(this, new WizardCanContinueEventArgs(true));
        }

        public PipetWizardFinishPage()
        {
            var labelTitle = new Label { Text = "Finished", Dock = DockStyle.Top, Height = 50, TextAlign = ContentAlignment.MiddleCenter, Font = new Font("Microsoft Sans Serif", 14.25F) };
            labelSummary = new Label { Dock = DockStyle.Fill, Padding = new Padding(30, 10, 30, 10) };
            Controls.Add(labelSummary);
            // Added after the fill label, so docking places the title at the top first and the
            // summary takes the remaining space.
            Controls.Add(labelTitle);
            BackColor = Color.Transparent;
            Size = new Size(1000, 480);
        }

        /// <param name="settings">The settings the wizard worked on.</param>
        /// <param name="preparationOnly">True when the wizard prepared the dilution series without applying it to the MEA plate.</param>
        public void Populate(PipetAutomationSettings settings, bool preparationOnly)
        {
            // Example: for two compounds with IDs A and B and a 24-well plate, this reads
            // "Compounds: 2", then "A, B", then "MEA Plate: 24 Wells", followed by the closing
            // sentence chosen by preparationOnly.
            labelSummary.Text =
                "Compounds: " + settings.Compounds.Count + Environment.NewLine +
                "Compounds in the dilution series: " + string.Join(", ", settings.Compounds.Select(x => x.CompoundID)) + Environment.NewLine +
                "MEA Plate: " + settings.MeaPlateWellCount + " Wells" + Environment.NewLine + Environment.NewLine +
                (preparationOnly
                    ? "The dilution series has been prepared. Save the settings to a file to apply the compounds later."
                    : "The pipet settings are complete.");
        }
    }
}
